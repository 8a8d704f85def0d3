/*
 * Holds the table names and logger name that the numerator code refers to.
 */
namespace Talneren.Numerator.BpmOnline
{
    public static class Constants
    {
        public const string NumberStorageTableName = "SmrNumberStorage";
        public const string SettingsTableName = "SmrNumeratorSettings";
        public const string NumeratorLoggerName = "SmrNumerator";
    }
}
