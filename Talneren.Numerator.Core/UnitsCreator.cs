/*
 * Turns an ordered list of part settings into formatting units for one number, one unit per part,
 * in the same order. Date parts share a single captured instant. Sequence parts advance their
 * storage counter while the units are built. Column parts copy display text from the entity.
 */
using System;
using System.Collections.Generic;
using Talneren.Numerator.Core.NumberUnits;
using Talneren.Numerator.Core.Settings;

namespace Talneren.Numerator.Core
{
    public class UnitsCreator
    {
        private static UnitsCreator _instance;

        public IList<INumberUnit> ConstructUnits(IEntity entity, IList<NumberPart> blocks)
        {
            var units = new List<INumberUnit>();
            // The clock is read once, so all date parts of one number come from the same instant.
            var date = DateTime.Now;
            foreach (var block in blocks)
            {
                INumberUnit unit = GetNumberUnitForPart(block, entity, date);
                units.Add(unit);
            }

            return units;
        }

        /// <summary>
        /// Maps a part's Type to a unit, and a type outside the listed cases contributes empty text
        /// instead of failing.
        /// </summary>
        private INumberUnit GetNumberUnitForPart(NumberPart numberPart, IEntity entity, DateTime date)
        {
            switch (numberPart.Type)
            {
                case NumberPartType.Text:
                    return new TextUnit(numberPart.Text);
                case NumberPartType.Year4:
                    return new Year4Unit(date);
                case NumberPartType.Year2:
                    return new Year2Unit(date);
                case NumberPartType.Month2:
                    return new Month2Unit(date);
                case NumberPartType.DayOfMonth2:
                    return new DayOfMonth2Unit(date);
                case NumberPartType.SequenceNumber:
                // No column is read here, because both sequence kinds only increment the part's
                // own NumberStorage.
                case NumberPartType.SequenceNumberByColumn:
                    var seqNumber = GetSequenceNumber(numberPart);
                    // A length of 0 leaves the number unpadded, while 3 turns 7 into "007".
                    return new NumberUnit(seqNumber, numberPart.Length);
                case NumberPartType.ColumnValue:
                    // The entity is used only here, so it matters only when ColumnValue parts are
                    // present.
                    var colValue = entity.GetDisplayColumnValue(numberPart.Column);
                    return new TextUnit(colValue);
                default:
                    return new TextUnit("");
            }
        }

        private int GetSequenceNumber(NumberPart numberPart)
        {
            // Each sequence part calls this once per generated number, so two sequence parts
            // sharing one storage draw two values.
            return numberPart.NumberStorage.IncrementNumber();
        }

        /// <summary>
        /// Created on first access and reused by later callers.
        /// </summary>
        public static UnitsCreator Instance => _instance ?? (_instance = new UnitsCreator());
    }
}
