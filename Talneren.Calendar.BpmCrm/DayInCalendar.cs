/*
 * One weekday entry of a calendar: its row Id, weekday, day type, and the work periods that
 * LoadDayPeriods attaches.
 */
using System;
using System.Collections.Generic;
using Talneren.Calendar.Core;

namespace Talneren.Calendar.BpmCrm
{
	public class DayInCalendar : IDayInCalendar
	{
		public Guid Id { get; set; }

		public DayOfWeek DayOfWeek { get; set; }

		public TypeOfDay Type { get; set; }

		public IList<DayWorkPeriod> WorkPeriods { get; } = new List<DayWorkPeriod>();
	}
}
