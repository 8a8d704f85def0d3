/*
 * Renders the date's year modulo 100 as two digits through the "yy" custom format.
 */
using System;

namespace Talneren.Numerator.Core.NumberUnits
{
    public class Year2Unit : INumberUnit
    {
        private readonly DateTime _date;

        public Year2Unit(DateTime date)
        {
            _date = date;
        }
        public string GetValue()
        {
            return _date.ToString("yy");
        }
    }
}
