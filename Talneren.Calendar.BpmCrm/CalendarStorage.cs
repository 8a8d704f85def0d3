/*
 * Loads a calendar from the DayInCalendar, DayOff and WorkingTimeInterval tables into the
 * Calendar, DayInCalendar and DayOff objects, and copies one calendar's rows onto another. Load
 * fills the day lists first, and the period loaders then match interval rows to those days by row
 * Id. Copying writes each day under a new Id, then writes its intervals pointing at that Id.
 * Day-of-week and day-type columns are translated through the Constants dictionaries in both
 * directions.
 */
using BPMSoft.Core;
using BPMSoft.Core.DB;
using System;
using System.Data;
using System.Linq;
using Talneren.Calendar.Core;

namespace Talneren.Calendar.BpmCrm
{
	public class CalendarStorage : ICalendarStorage
	{
		private readonly UserConnection _userConnection;

		public CalendarStorage(UserConnection userConnection)
		{
			_userConnection = userConnection;
		}

		private void LoadDays(Calendar calendar)
		{
			var select = new Select(_userConnection)
				.From("DayInCalendar")
				.Column("Id")
				.Column("DayOfWeekId")
				.Column("DayTypeId")
				.Where("CalendarId")
				.IsEqual(Column.Parameter(calendar.Id)) as Select;
			// The read asks for no-lock hints, as do the other loaders in this class.
			select.SpecifyNoLockHints(withNoLock: true);
			using(var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using(var reader = select.ExecuteReader(dbExecutor))
				{
					while(reader.Read())
					{
						Guid id = reader.GetGuid(0);
						Guid dayOfWeekId = reader.GetGuid(1);
						Guid dayTypeId = reader.GetGuid(2);
						DayInCalendar day = new DayInCalendar
						{
							Id = id,
							DayOfWeek = Constants.DayOfWeek[dayOfWeekId],
							Type = Constants.DayType[dayTypeId]
						};
						calendar.Days.Add(day);
					}
				}
			}
		}
		private void LoadOffDays(Calendar calendar)
		{
			var select = new Select(_userConnection)
				.From("DayOff")
				.Column("Id")
				.Column("Date")
				.Column("DayTypeId")
				.Where("CalendarId")
				.IsEqual(Column.Parameter(calendar.Id)) as Select;
			select.SpecifyNoLockHints(withNoLock: true);
			using(var dbExecutor = _userConnection.EnsureDBConnection())
			{
				using(var reader = select.ExecuteReader(dbExecutor))
				{
					while(reader.Read())
					{
						Guid id = reader.GetGuid(0);
						DateTime date = reader.GetDateTime(1);
						Guid dayTypeId = reader.GetGuid(2);
						DayOff day = new DayOff
						{
							Id = id,
							Date = date.Date,
							Type = Constants.DayType[dayTypeId]
						};
						calendar.OffDays.Add(day);
					}
				}
			}
		}

		/// <summary>
		/// The order matters: the two period loaders collect ids from Days and OffDays, so running
		/// them before LoadDays or LoadOffDays would attach no periods.
		/// </summary>
		public ICalendar Load(Guid id)
		{
			var calendar = new Calendar(id);
			this.LoadDays(calendar);
			this.LoadOffDays(calendar);
			this.LoadDayPeriods(calendar);
			this.LoadDayOffPeriods(calendar);
			return calendar;
		}

		/// <summary>
		/// Appends copies to the target without removing rows it already has, so copying twice
		/// duplicates days. targetCalendar must be a Calendar, or the cast throws; only its Id is
		/// used.
		/// </summary>
		public void CopyCalendar(ICalendar sourceCalendar, ICalendar targetCalendar)
		{
			SaveWorkDays(sourceCalendar.Days, (Calendar)targetCalendar);
			SaveOffDays(sourceCalendar.OffDays, (Calendar)targetCalendar);
		}

		/// <summary>
		/// A Type missing from DayTypeReverse throws before that day's row is written, but rows
		/// already inserted for earlier days remain.
		/// </summary>
		private void SaveOffDays(System.Collections.Generic.IList<IOffDay> sourceCalendarOffDays, Calendar targetCalendar)
		{
			foreach(var sourceCalendarOffDay in sourceCalendarOffDays)
			{
				// A fresh Id is needed because the source row keeps its own; the intervals below
				// reference this new Id through DayOffId.
				Guid newId = Guid.NewGuid();
				Insert insertDayOff = new Insert(_userConnection).Into("DayOff")
					.Set("Id", Column.Parameter(newId))
					.Set("Date", Column.Parameter(sourceCalendarOffDay.Date))
					.Set("DayTypeId", Column.Parameter(Constants.DayTypeReverse[sourceCalendarOffDay.Type]))
					.Set("CalendarId", Column.Parameter(targetCalendar.Id)) as Insert;
				insertDayOff.Execute();

				foreach(var period in sourceCalendarOffDay.WorkPeriods)
				{
					Insert insertWorkTimeInterval = new Insert(_userConnection).Into("WorkingTimeInterval")
						.Set("DayOffId", Column.Parameter(newId))
						.Set("From", Column.Parameter(period.Start))
						.Set("To", Column.Parameter(period.End)) as Insert;
					insertWorkTimeInterval.Execute();
				}
			}
		}

		private void SaveWorkDays(System.Collections.Generic.IList<IDayInCalendar> sourceCalendarDays, Calendar targetCalendar)
		{
			foreach(var sourceCalendarDay in sourceCalendarDays)
			{
				Guid newId = Guid.NewGuid();
				Insert insertDayInCalendar = new Insert(_userConnection).Into("DayInCalendar")
					.Set("Id", Column.Parameter(newId))
					.Set("DayOfWeekId", Column.Parameter(Constants.DayOfWeekReverse[sourceCalendarDay.DayOfWeek]))
					.Set("DayTypeId", Column.Parameter(Constants.DayTypeReverse[sourceCalendarDay.Type]))
					.Set("CalendarId", Column.Parameter(targetCalendar.Id)) as Insert;
				insertDayInCalendar.Execute();

				// Each period is written with only the DayInCalendarId link set, which is the key
				// LoadDayPeriods later filters on.
				foreach(var period in sourceCalendarDay.WorkPeriods)
				{
					Insert insertWorkTimeInterval = new Insert(_userConnection).Into("WorkingTimeInterval")
						.Set("DayInCalendarId", Column.Parameter(newId))
						.Set("From", Column.Parameter(period.Start))
						.Set("To", Column.Parameter(period.End)) as Insert;
					insertWorkTimeInterval.Execute();
				}
			}
		}

		private void LoadDayOffPeriods(ICalendar calendar)
		{
			// The casts assume the entries are DayOff objects, which holds for calendars built by
			// Load.
			Guid[] ids = calendar.OffDays.Select(d => ((DayOff)d).Id).ToArray();
			// With no off days, the query is skipped rather than issued with an empty IN list.
			if(ids.Length > 0)
			{
				var select = new Select(_userConnection)
					.From("WorkingTimeInterval")
					.Column("DayOffId")
					.Column("From")
					.Column("To")
					.Where("DayOffId")
					.In(Column.Parameters(ids)) as Select;
				select.SpecifyNoLockHints(withNoLock: true);
				using(var dbExecutor = _userConnection.EnsureDBConnection())
				{
					using(var reader = select.ExecuteReader(dbExecutor))
					{
						while(reader.Read())
						{
							Guid dayId = reader.GetGuid(0);
							// From and To are read as TimeSpan, so the columns must hold
							// time-of-day values, or the casts throw.
							TimeSpan from = (TimeSpan)reader.GetValue(1);
							TimeSpan to = (TimeSpan)reader.GetValue(2);
							// Each row is matched by a linear search, costing rows times days; a
							// row whose id matches nothing is skipped by the null-conditional
							// call.
							var day = calendar.OffDays.FirstOrDefault(d => ((DayOff)d).Id == dayId);
							day?.WorkPeriods.Add(new DayWorkPeriod(from, to));
						}
					}
				}
			}
		}
		private void LoadDayPeriods(ICalendar calendar)
		{
			Guid[] ids = calendar.Days.Select(d => ((DayInCalendar)d).Id).ToArray();
			if(ids.Length > 0)
			{
				var select = new Select(_userConnection)
					.From("WorkingTimeInterval")
					.Column("DayInCalendarId")
					.Column("From")
					.Column("To")
					.Where("DayInCalendarId")
					.In(Column.Parameters(ids)) as Select;
				select.SpecifyNoLockHints(withNoLock: true);
				using(var dbExecutor = _userConnection.EnsureDBConnection())
				{
					using(var reader = select.ExecuteReader(dbExecutor))
					{
						while(reader.Read())
						{
							Guid dayId = reader.GetGuid(0);
							TimeSpan from = (TimeSpan)reader.GetValue(1);
							TimeSpan to = (TimeSpan)reader.GetValue(2);
							// Same matching as for off days, but against Days by DayInCalendar.Id.
							var day = calendar.Days.FirstOrDefault(d => ((DayInCalendar)d).Id == dayId);
							day?.WorkPeriods.Add(new DayWorkPeriod(from, to));
						}
					}
				}
			}
		}
	}
}
