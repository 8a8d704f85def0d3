/*
 * Holds one schema's numerator settings as deserialized from the stored JSON: the target column,
 * the default blocks and the lookup-keyed conditions.
 */
using System;
using System.Collections.Generic;
using Talneren.Numerator.Core.Settings;

namespace Talneren.Numerator.BpmOnline
{
    [Serializable]
    public class NumeratorSetting
    {
        public string SchemaName { get; set; }
        public Lookup NumberColumn { get; set; }
        public bool IsEnabled { get; set; }
        public IList<NumeratorBlock> Default { get; set; }
        /// <summary>
        /// Value holds the column path that is read as a Guid to pick a condition.
        /// </summary>
        public Lookup ConditionLookupColumn { get; set; }
        public IList<Condition> Conditions { get; set; }
    }

    [Serializable]
    public class Condition
    {
        /// <summary>
        /// Value.Value must parse as a Guid to be matched against the entity's lookup value.
        /// </summary>
        public Lookup Value { get; set; }
        public IList<NumeratorBlock> Blocks { get; set; }
    }

    [Serializable]
    public class Lookup
    {
        public string Value { get; set; }
    }

    [Serializable]
    public class NumeratorBlock
    {
        public NumberPartType Type { get; set; }
        public IncrementType IncrementType { get; set; }
        public string Text { get; set; }
        public int Length { get; set; }
        public string Column { get; set; }
    }
}
