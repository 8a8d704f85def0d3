/*
 * Absolute work interval built by GetWorkPeriod. IsWorkDate tests inclusively whether a moment
 * lies between StartDate and EndDate, so both endpoints count as work time.
 */
using System;

namespace Talneren.Calendar.Core
{
    public class WorkPeriod : IWorkPeriod
    {
        public WorkPeriod(DateTime start, DateTime end)
        {
            StartDate = start;
            EndDate = end;
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }

        public bool IsWorkDate(DateTime date)
        {
            if (StartDate <= date && EndDate >= date)
            {
                return true;
            }
            return false;
        }
    }
}
