/*
 * Holds one recognized fact as a name paired with a value of any type.
 */
namespace Talneren.Recognizer.Core
{
    public class Fact
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
