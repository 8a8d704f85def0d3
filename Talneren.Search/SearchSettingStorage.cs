/*
 * Keeps each section's search settings as a JSON string in the Data column of the settings table,
 * one row per Name. Saving writes the row and then applies the settings to the database index
 * through BpmFullTextSearchEngine. LoadSettings returns every stored row deserialized, enabled or
 * not, for Search to filter.
 */
#region Using Directives

using System;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

#endregion

namespace Talneren.Search
{
	public static class SearchSettingStorage
	{
		public static void SaveSettings(string schemaName, string settings, UserConnection userConnection)
		{
            var select = (Select) new Select(userConnection)
                .Column("Id").From(Constants.SettingsTableName)
                .Where("Name").IsEqual(Column.Parameter(schemaName));
            // Guid.Empty means no row has this Name yet, so a row is inserted. Otherwise the
            // existing row is overwritten and the index is rebuilt as an update.
            Guid id = select.ExecuteScalar<Guid>();
		    bool isUpdate = false;
            if (id == Guid.Empty)
		    {
                var settingsInsert = new Insert(userConnection)
                    .Into(Constants.SettingsTableName)
                    .Set("Data", Column.Parameter(settings))
                    .Set("Name", Column.Parameter(schemaName));

                settingsInsert.Execute();
            }
            else
		    {
		        isUpdate = true;
		        var settingsUpdate = (Query) new Update(userConnection, Constants.SettingsTableName)
                    .Set("Data", Column.Parameter(settings))
                    .Where("Name").IsEqual(Column.Parameter(schemaName));
                settingsUpdate.Execute();
		    }

            // The index is applied from the SchemaName inside the JSON, not from the schemaName
            // argument used as the row's Name.
            var globalSearchSettings = JsonConvert.DeserializeObject<SearchSettings>(settings);
            var engine = new BpmFullTextSearchEngine(userConnection);
		    engine.ApplySettings(globalSearchSettings, isUpdate);
		}

		/// <summary>
		/// Returns the stored JSON for one Name as it is, without deserializing it.
		/// </summary>
		public static string LoadSerializedSettings(string schemaName, UserConnection userConnection)
		{
            var settingsSelect = (Select) new Select(userConnection)
                .Column("Data")
                .From(Constants.SettingsTableName)
                .Where("Name").IsEqual(Column.Parameter(schemaName));

            return settingsSelect.ExecuteScalar<string>();
		}

        public static List<SearchSettings> LoadSettings(UserConnection userConnection)
        {
            var settings = new List<SearchSettings>();

            var settingsSelect = new Select(userConnection)
                .Column("Data")
                .From(Constants.SettingsTableName);

            using (DBExecutor dbExecutor = userConnection.EnsureDBConnection())
            {
                using (IDataReader reader = settingsSelect.ExecuteReader(dbExecutor))
                {
                    while (reader.Read())
                    {
                        // Each row's JSON is deserialized on its own; disabled settings are kept
                        // in the list.
                        string serializedSettings = reader.GetString(0);
                        var setting = JsonConvert.DeserializeObject<SearchSettings>(serializedSettings);
                        settings.Add(setting);
                    }
                }
            }

            return settings;
        }
	}
}
