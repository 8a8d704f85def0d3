/*
 * Renders the date's full year number as text, without padding to four digits.
 */
using System;

namespace Talneren.Numerator.Core.NumberUnits
{
    public class Year4Unit : INumberUnit
    {
        private readonly DateTime _date;

        public Year4Unit(DateTime date)
        {
            _date = date;
        }
        public string GetValue()
        {
            return _date.Year.ToString();
        }
    }
}
