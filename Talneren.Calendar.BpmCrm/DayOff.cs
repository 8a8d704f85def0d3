/*
 * Dated exception entry of a calendar; LoadOffDays stores Date without its time part, and
 * LoadDayOffPeriods adds work periods.
 */
using System;
using System.Collections.Generic;
using Talneren.Calendar.Core;

namespace Talneren.Calendar.BpmCrm
{
	public class DayOff : IOffDay
	{
		public Guid Id { get; set; }

		public DateTime Date { get; set; }

		public TypeOfDay Type { get; set; }

		public IList<DayWorkPeriod> WorkPeriods { get; } = new List<DayWorkPeriod>();
	}
}
