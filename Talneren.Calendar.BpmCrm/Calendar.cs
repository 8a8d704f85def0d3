/*
 * Holds a calendar's identifier plus the weekly days and dated off days that CalendarStorage fills
 * when loading it.
 */
using System;
using System.Collections.Generic;
using Talneren.Calendar.Core;

namespace Talneren.Calendar.BpmCrm
{
	public class Calendar : ICalendar
	{
		public IList<IDayInCalendar> Days { get; } = new List<IDayInCalendar>();
		public IList<IOffDay> OffDays { get; } = new List<IOffDay>();
		public Calendar(Guid id)
		{
			Id = id;
		}

		public Guid Id { get; }
	}
}
