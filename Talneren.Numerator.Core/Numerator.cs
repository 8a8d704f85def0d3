/*
 * Builds a number string for an entity in two steps: the settings become units, and then the units
 * are concatenated. The first step advances sequence counters and captures the date.
 */
using System.Collections.Generic;
using Talneren.Numerator.Core.NumberUnits;
using Talneren.Numerator.Core.Settings;

namespace Talneren.Numerator.Core
{
    public class Numerator : INumerator
    {
        private readonly NumberGenerator _generator;
        private readonly UnitsCreator _unitsCreator;

        public Numerator(NumberGenerator generator, UnitsCreator unitsCreator)
        {
            _generator = generator;
            _unitsCreator = unitsCreator;
        }

        public string GetNumber(IEntity entity, IList<NumberPart> settings)
        {
            // Units must exist before generation because each unit fixes its value, including any
            // incremented counter.
            var units = _unitsCreator.ConstructUnits(entity, settings);
            return _generator.GenerateNumber(units);
        }
    }
}
