/*
 * Names the settings table that SearchSettingStorage reads and writes.
 */
namespace Talneren.Search
{
    public static class Constants
    {
        public const string SettingsTableName = "SmrSearchSettings";
    }
}
