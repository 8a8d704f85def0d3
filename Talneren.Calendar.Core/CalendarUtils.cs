/*
 * Computes work-time arithmetic over an ICalendar. AddWorkHours repeatedly asks GetWorkPeriod for
 * the next work period at or after a moment and spends hours in it until the remainder fits.
 * GetWorkPeriod scans forward day by day, checking date-specific entries before the weekday
 * schedule.
 */
using System;
using System.Linq;

namespace Talneren.Calendar.Core
{
    public class CalendarUtils
    {
        private readonly ICalendar _calendar;

        public CalendarUtils(ICalendar calendar)
        {
            _calendar = calendar;
        }

        /// <summary>
        /// Example with Monday to Friday 09:00–17:00 and start Monday 10:00: 7 hours remain that
        /// day. With 3 hours it returns Monday 13:00. With 10 hours it uses 7, then Tuesday
        /// 09:00–17:00 holds 8 of the 3 left, so it returns Tuesday 12:00. Hours of zero or less
        /// return startDate unchanged.
        /// </summary>
        public DateTime AddWorkHours(DateTime startDate, double hours)
        {
            while (hours > 0)
            {
                var workDay = GetWorkPeriod(startDate);

                if (workDay.StartDate >= startDate)
                {
                    var totalHours = workDay.EndDate - workDay.StartDate;

                    if (totalHours.TotalHours >= hours)
                    {
                        return workDay.StartDate.AddHours(hours);
                    }
                    hours -= totalHours.TotalHours;

                    // Stepping one second past the end matters because GetWorkPeriod's first-day
                    // matching is inclusive of End, so it would return this same period again.
                    startDate = workDay.EndDate.AddSeconds(1);
                }
                else
                {
                    var totalHours = workDay.EndDate - startDate;

                    if (totalHours.TotalHours >= hours)
                    {
                        return startDate.AddHours(hours);
                    }
                    hours -= totalHours.TotalHours;

                    startDate = workDay.EndDate.AddSeconds(1);
                }
            }

            return startDate;
        }

        public IWorkPeriod GetWorkPeriod(DateTime date)
        {
            var original = date;
            // Only weekday entries of type Work take part; weekdays marked Off are never matched.
            var workDays = _calendar.Days.Where(d => d.Type == TypeOfDay.Work).ToArray();
            // The bound covers a full week plus one extra day for each date-specific entry.
            for (int count = 8 + _calendar.OffDays.Count, i = 0; i < count; i++)
            {
                // A matching date-specific entry replaces the weekday schedule for that date. If
                // its type is Off, the day yields nothing and the scan moves on.
                var offDay = _calendar.OffDays.FirstOrDefault(d => d.Date == date.Date);
                if (offDay != null)
                {
                    if (offDay.Type == TypeOfDay.Work)
                    {
                        // On the first day, a period that has already started but not ended still
                        // qualifies, which AddWorkHours handles in its else branch.
                        var offDaySchedule = offDay.WorkPeriods.OrderBy(s => s.Start).FirstOrDefault(s => i > 0 || s.End >= date.TimeOfDay);
                        if (offDaySchedule != null)
                            return new WorkPeriod(date.Date.Add(offDaySchedule.Start), date.Date.Add(offDaySchedule.End));
                    }
                }
                else
                {
                    var dayOfWeek = date.DayOfWeek;
                    var workDay = workDays.FirstOrDefault(d => d.DayOfWeek == dayOfWeek);
                    if (workDay != null)
                    {
                        DayWorkPeriod workDaySchedule = null;
                        // On later days, date still carries the original time of day, so the time
                        // is ignored and the day's earliest period is taken.
                        if (i > 0 && workDay.WorkPeriods.Count > 0)
                        {
                            workDaySchedule = workDay.WorkPeriods.OrderBy(s => s.Start).FirstOrDefault();
                            return new WorkPeriod(date.Date.Add(workDaySchedule.Start),
                                date.Date.Add(workDaySchedule.End));
                        }

                        if (i == 0)
                        {
                            // This first match follows list order, not start order.
                            workDaySchedule = workDay.WorkPeriods.FirstOrDefault(p => p.Start <= date.TimeOfDay && p.End >= date.TimeOfDay);
                            if(workDaySchedule != null)
                                return new WorkPeriod(date.Date.Add(workDaySchedule.Start), date.Date.Add(workDaySchedule.End));

                            workDaySchedule = workDay.WorkPeriods.OrderBy(p => p.Start).FirstOrDefault(p => p.Start >= date.TimeOfDay);
                            if (workDaySchedule != null)
                                return new WorkPeriod(date.Date.Add(workDaySchedule.Start), date.Date.Add(workDaySchedule.End));
                        }
                    }
                }

                date = date.AddDays(1);
            }

            // Fallback when nothing is found: a 00:00–23:00 span on the same date, or on the next
            // date when the time is 23:00 or later.
            var day = original.TimeOfDay < TimeSpan.FromHours(23) ? original.Date : original.Date.AddDays(1);
            return new WorkPeriod(day, day.AddHours(23));
        }
    }
}
