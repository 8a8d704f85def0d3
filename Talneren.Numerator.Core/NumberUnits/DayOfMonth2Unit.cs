/*
 * Formats the day of a fixed date as two digits, so the 5th gives "05".
 */
using System;

namespace Talneren.Numerator.Core.NumberUnits
{
    public class DayOfMonth2Unit : INumberUnit
    {
        private readonly DateTime _date;

        public DayOfMonth2Unit(DateTime date)
        {
            _date = date;
        }

        public string GetValue()
        {
            return _date.Day.ToString("d2");
        }
    }
}
