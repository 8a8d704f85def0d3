/*
 * Formats the month of a fixed date as two digits, so March gives "03".
 */
using System;

namespace Talneren.Numerator.Core.NumberUnits
{
    public class Month2Unit : INumberUnit
    {
        private readonly DateTime _date;

        public Month2Unit(DateTime date)
        {
            _date = date;
        }

        public string GetValue()
        {
            return _date.Month.ToString("d2");
        }
    }
}
