/*
 * Fills a number column on an entity being inserted, using the JSON settings stored for its
 * schema. The settings' blocks, chosen by a lookup condition or taken from the defaults, become
 * number parts. Sequence parts get a counter row in the database. The core numerator then builds
 * the string from the entity and the parts. Document entities are also numbered from a fixed base
 * setting before their own schema setting is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Talneren.Numerator.BpmOnline.Incrementer;
using Talneren.Numerator.Core;
using Talneren.Numerator.Core.Settings;
using BPMSoft.Core;
using BPMSoft.Core.Entities;

namespace Talneren.Numerator.BpmOnline
{
    public class InsertingEntityNumeratorHandler
    {
        private readonly ILog _log = LogManager.GetLogger(Constants.NumeratorLoggerName);
        private static readonly IIncrementer YearIncrementer = new YearIncrementer();
        private static readonly IIncrementer SimpleIncrementer = new SimpleIncrementer();

        private static InsertingEntityNumeratorHandler _instance;

        /// <summary>
        /// Any exception is logged and swallowed, so the insert goes on with the number column left
        /// as it was.
        /// </summary>
        public void OnInserting(BPMSoft.Core.Entities.Entity entity, UserConnection userConnection)
        {
            try
            {
                string schemaName = entity.Schema.Name;
                NumeratorSetting setting = NumeratorSettingStorage.LoadSettings(schemaName, userConnection);
                if (schemaName == "Document")
                {
                    NumeratorSetting baseSetting = NumeratorSettingStorage.LoadBaseSettings(userConnection);
                    var docEntity = new BpmOnline.Entity(entity);
                    var docParts = CreateNumberParts(baseSetting, docEntity, userConnection);
                    var docNumerator = new Core.Numerator(
                        NumberGenerator.Instance, UnitsCreator.Instance);
                    string docNumber = docNumerator.GetNumber(docEntity, docParts);
                    entity.SetColumnValue(baseSetting.NumberColumn.Value, docNumber);
                }
                // For a Document with its own enabled setting, both numbers are generated, and if
                // they target the same column this later write wins.
                if (setting != null && setting.IsEnabled)
                {
                    var newEntity = new BpmOnline.Entity(entity);
                    var parts = CreateNumberParts(setting, newEntity, userConnection);
                    var numerator = new Core.Numerator(
                        NumberGenerator.Instance, UnitsCreator.Instance);
                    string number = numerator.GetNumber(newEntity, parts);
                    entity.SetColumnValue(setting.NumberColumn.Value, number);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        private IList<NumberPart> CreateNumberParts(NumeratorSetting settings, BpmOnline.Entity entity, UserConnection userConnection)
        {
            List<NumberPart> result = new List<NumberPart>();
            IList<NumeratorBlock> blocks = null;
            // The entity's value in the condition column picks the first condition whose stored
            // value parses to the same Guid. With no match, no condition column or no conditions,
            // the default blocks are used.
            if (settings.ConditionLookupColumn != null && settings.Conditions.Count > 0)
            {
                object conditionColumnValue = entity.Get<Guid>(settings.ConditionLookupColumn.Value);
                // Guid.Parse throws on a malformed stored value, which ends numbering for this
                // insert through the catch in OnInserting.
                var condition = settings.Conditions.FirstOrDefault(c => Guid.Parse(c.Value.Value) == (Guid)conditionColumnValue);
                if (condition != null)
                {
                    blocks = condition.Blocks;
                }
            }
            if (blocks == null)
            {
                blocks = settings.Default;
            }
            foreach (NumeratorBlock block in blocks)
            {
                // Each block becomes one part, in the same order; blocks of other types than the
                // two sequence types get no storage.
                var part = new NumberPart
                {
                    Column = block.Column,
                    Length = block.Length,
                    Text = block.Text,
                    Type = block.Type,
                    NumberStorage = GetNumberStorage(settings, block, entity, userConnection)
                };
                result.Add(part);
            }
            return result;
        }

        /// <summary>
        /// SequenceNumber parts share one yearly counter per schema, so it counts all records of the schema and
        /// resets every year.
        /// </summary>
        private INumberStorage GetNumberStorage(NumeratorSetting settings,  NumeratorBlock block, BpmOnline.Entity entity, UserConnection userConnection)
        {
            if (block.Type == NumberPartType.SequenceNumber)
            {
                return new NumberStorage(settings.SchemaName, userConnection, YearIncrementer);
            }
            else if (block.Type == NumberPartType.SequenceNumberByColumn)
            {
                // For a binding value g on column Account of schema Contract, the counter name is
                // Contract_Account_g, so each referenced record has its own counter that never
                // resets.
                object recordBindingValue = entity.Get<Guid>(block.Column);
                string key = settings.SchemaName + "_" + block.Column + "_" + recordBindingValue;
                return new NumberStorage(key, userConnection, SimpleIncrementer);
            }

            return null;
        }

        /// <summary>
        /// Creates one shared handler on first access; the incrementers are static and stateless,
        /// so an instance holds only its logger.
        /// </summary>
        public static InsertingEntityNumeratorHandler Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new InsertingEntityNumeratorHandler();
                return _instance;
            }
        }
    }
}
