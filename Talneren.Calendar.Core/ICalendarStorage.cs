/*
 * Declares loading a calendar by Guid and copying from a source calendar to a target.
 */
using System;

namespace Talneren.Calendar.Core
{
    public interface ICalendarStorage
    {
        ICalendar Load(Guid id);

        void CopyCalendar(ICalendar sourceCalendar, ICalendar targetCalendar);
    }
}
