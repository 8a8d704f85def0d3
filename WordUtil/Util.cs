/*
 * Small helpers for numbered names, empty-string checks and choosing between two values.
 */
namespace WordUtil;

public class Util {
  public static string GetNextWithPrefix (string prefix, ref int count) {
    // Post-increment makes the first call return the bare prefix, so later calls give prefix2,
    // prefix3 and so on.
    if (count++ == 0) {
      return prefix;
    } else {
      return prefix + count.ToString();
    }
  }

  public static bool isEmpty (string? a) {
    return a == null || a.Length == 0;
  }

  public static bool IsntEmpty (string? a) {
    return !isEmpty(a);
  }

  public static T ThisorThat<T>(T a, T b, System.Predicate<T> check) {
    if (check == null) {
      return a != null ? a : b;
    } else {
      return check(a) ? a : b;
    }
  }
}
