/*
 * Joins already built units into one string in list order, with no separators between parts.
 */
using System.Collections.Generic;
using System.Text;
using Talneren.Numerator.Core.NumberUnits;

namespace Talneren.Numerator.Core
{
    public class NumberGenerator
    {
        private static NumberGenerator _instance;

        public string GenerateNumber(IList<INumberUnit> units)
        {
            var sb = new StringBuilder(32);
            foreach (var item in units)
            {
                // Sequence counters were advanced when the units were built, so this only reads
                // formatted text.
                sb.Append(item.GetValue());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Created on first access and reused by later callers.
        /// </summary>
        public static NumberGenerator Instance => _instance ?? (_instance = new NumberGenerator());
    }
}
