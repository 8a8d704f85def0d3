/*
 * Reads and writes per-schema numerator settings as JSON in the settings table and caches the
 * deserialized objects. Lookups check a process-wide dictionary first and then the platform's
 * thread-session cache. Saving writes the row and refreshes both caches. A separate base setting
 * is read by a fixed Id on every call, bypassing the caches.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using BPMSoft.Core;
using BPMSoft.Core.DB;

namespace Talneren.Numerator.BpmOnline
{
    public static class NumeratorSettingStorage
    {
        /// <summary>
        /// Static, so cached settings are shared by all connections and users in the process until
        /// a save replaces them.
        /// </summary>
        private static ConcurrentDictionary<string, NumeratorSetting> _memoryCache = new ConcurrentDictionary<string, NumeratorSetting>();

        /// <summary>
        /// Returns the raw Data text for the row whose Name is the schema name, without caching.
        /// </summary>
        public static string LoadSerializedSettings(string schemaName, UserConnection userConnection)
        {
            var selectQuery = new Select(userConnection).Column("Data")
                                    .From(Constants.SettingsTableName)
                                        .Where("Name").IsEqual(Column.Parameter(schemaName));
            return selectQuery.ExecuteScalar<string>();
        }

        /// <summary>
        /// The row is found by a fixed Id rather than by Name, and it is deserialized on each call
        /// without caching.
        /// </summary>
        public static NumeratorSetting LoadBaseSettings(UserConnection userConnection)
        {
            var selectQuery = new Select(userConnection).Column("Data")
                                    .From(Constants.SettingsTableName)
                                        .Where("Id").IsEqual(Column.Parameter(Guid.Parse("9109bd11-67b7-4d6c-b05a-a62cc81b5143")));
            string settings = selectQuery.ExecuteScalar<string>();
            return JsonConvert.DeserializeObject<NumeratorSetting>(settings);
        }

        public static void SaveSettings(string schemaName, string settings, UserConnection userConnection)
        {
            var selectQuery = new Select(userConnection).Column("Id")
                .From(Constants.SettingsTableName)
                    .Where("Name").IsEqual(Column.Parameter(schemaName));
            // The code treats an empty Guid as no existing row and inserts one; otherwise all rows
            // with this Name get the new Data.
            Guid detailId = selectQuery.ExecuteScalar<Guid>();
            if (detailId == Guid.Empty)
            {
                var insert = new Insert(userConnection)
                            .Into(Constants.SettingsTableName)
                            .Set("Data", Column.Parameter(settings))
                            .Set("Name", Column.Parameter(schemaName));
                insert.Execute();
            }
            else
            {
                var update = new Update(userConnection, Constants.SettingsTableName)
                                    .Set("Data", Column.Parameter(settings))
                                        .Where("Name").IsEqual(Column.Parameter(schemaName));
                update.Execute();
            }
            // The cache gets a fresh deserialization of the saved text, so later loads in this
            // process see it without a query.
            SetCachedSetting(schemaName, JsonConvert.DeserializeObject<NumeratorSetting>(settings));
        }

        /// <summary>
        /// Returns null when no row exists or Data is empty; a cached null counts as none, so a null
        /// result is read again next time.
        /// </summary>
        public static NumeratorSetting LoadSettings(string schemaName, UserConnection userConnection)
        {
            NumeratorSetting setting = GetCachedSetting(schemaName);
            if (setting == null)
            {
                // On a cache miss the row is queried, and if it is found, its deserialized setting
                // is cached in both places.
                string settings = LoadSerializedSettings(schemaName, userConnection);
                if (string.IsNullOrEmpty(settings))
                {
                    return null;
                }
                setting = JsonConvert.DeserializeObject<NumeratorSetting>(settings);
                SetCachedSetting(schemaName, setting);
            }

            return setting;
        }

        private static NumeratorSetting GetCachedSetting(string schemaName)
        {
            if (!_memoryCache.TryGetValue(schemaName, out var numeratorSetting))
            {
                // A miss in the process dictionary falls back to the thread-session cache, which
                // is read by the schema-prefixed key.
                numeratorSetting =
                    (NumeratorSetting) BPMSoft.Core.Store.Store.Cache[BPMSoft.Core.Store.CacheLevel.ThreadSession]
                        ["SmrNumeratorSetting_" + schemaName];
            }

            return numeratorSetting;
        }
        
        private static void SetCachedSetting(string schemaName, NumeratorSetting settings)
        {
            // Writes the same instance to both caches; null (empty settings saved) replaces what was
            // cached before.
            BPMSoft.Core.Store.Store.Cache[BPMSoft.Core.Store.CacheLevel.ThreadSession]
                    ["SmrNumeratorSetting_" + schemaName] = _memoryCache[schemaName] = settings;
        }
    }
}
