/*
 * Holds one daily work range as time-of-day offsets, which CalendarUtils adds to a date.
 */
using System;

namespace Talneren.Calendar.Core
{
    public class DayWorkPeriod
    {
        public DayWorkPeriod(TimeSpan start, TimeSpan end)
        {
            Start = start;
            End = end;
        }

        public TimeSpan Start { get; }

        public TimeSpan End { get; }
    }
}
