/*
 * Models a weekly work calendar: per-weekday schedules, plus date-specific entries that override
 * the weekday. Each day is typed work or off, and its work periods are time-of-day ranges.
 */
using System;
using System.Collections.Generic;

namespace Talneren.Calendar.Core
{
    public interface ICalendar
    {
        IList<IDayInCalendar> Days { get; }

        IList<IOffDay> OffDays { get; }
    }

    public interface IDayInCalendar
    {
        DayOfWeek DayOfWeek { get; }

        TypeOfDay Type { get; }

        IList<DayWorkPeriod> WorkPeriods { get; }
    }

    public interface IOffDay
    {
        DateTime Date { get; }

        TypeOfDay Type { get; }

        IList<DayWorkPeriod> WorkPeriods { get; }
    }

    public interface IWorkPeriod
    {
        DateTime StartDate { get; }

        DateTime EndDate { get; }

        bool IsWorkDate(DateTime date);
    }

    public enum TypeOfDay
    {
        Work,
        Off,
        /// <summary>
        /// These aliases share values with Work and Off, so a check against TypeOfDay.Work also
        /// matches WorkDayWithSpecificWorkTime.
        /// </summary>
        WorkDayWithSpecificWorkTime = Work,
        Weekend = Off
    }
}
