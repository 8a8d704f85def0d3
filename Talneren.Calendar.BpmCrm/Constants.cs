/*
 * Maps the database's fixed record ids for weekdays and day types to the .NET DayOfWeek and
 * TypeOfDay values, with reverse maps used when writing.
 */
using System;
using System.Collections.Generic;
using Talneren.Calendar.Core;

namespace Talneren.Calendar.BpmCrm
{
	public static class Constants
	{
		public static IDictionary<Guid, DayOfWeek> DayOfWeek =
			new Dictionary<Guid, DayOfWeek>()
			{
				{ Guid.Parse("83B2C5F1-984B-487A-BD5E-0E79287A092D"), System.DayOfWeek.Sunday },
				{ Guid.Parse("7F28B7C1-89D7-45EF-874D-629994ADD23E"), System.DayOfWeek.Tuesday },
				{ Guid.Parse("424E49A3-1DB9-47CB-95D2-6AF06F64614F"), System.DayOfWeek.Monday },
				{ Guid.Parse("E9DBB6CB-A7BF-4C22-A5A3-186FD3E3F99C"), System.DayOfWeek.Friday },
				{ Guid.Parse("C33F5141-C4ED-4A37-BF65-217C431887A6"), System.DayOfWeek.Wednesday },
				{ Guid.Parse("75D4DBA1-E059-4FD2-AD92-7D7C92C0D8CB"), System.DayOfWeek.Saturday },
				{ Guid.Parse("254B8EF9-56EC-471A-8A4A-F2C5F2E8F90F"), System.DayOfWeek.Thursday }
			};

		public static IDictionary<System.DayOfWeek, Guid> DayOfWeekReverse =
			new Dictionary<System.DayOfWeek, Guid>()
			{
				{ System.DayOfWeek.Sunday, Guid.Parse("83B2C5F1-984B-487A-BD5E-0E79287A092D") },
				{ System.DayOfWeek.Tuesday,Guid.Parse("7F28B7C1-89D7-45EF-874D-629994ADD23E")},
				{ System.DayOfWeek.Monday, Guid.Parse("424E49A3-1DB9-47CB-95D2-6AF06F64614F")},
				{ System.DayOfWeek.Friday,Guid.Parse("E9DBB6CB-A7BF-4C22-A5A3-186FD3E3F99C")},
				{ System.DayOfWeek.Wednesday,Guid.Parse("C33F5141-C4ED-4A37-BF65-217C431887A6")},
				{ System.DayOfWeek.Saturday,Guid.Parse("75D4DBA1-E059-4FD2-AD92-7D7C92C0D8CB")},
				{ System.DayOfWeek.Thursday,Guid.Parse("254B8EF9-56EC-471A-8A4A-F2C5F2E8F90F")}
			};

		/// <summary>
		/// Two different ids both load as Weekend, and WorkDayWithSpecificWorkTime is the only
		/// other type listed; any other id throws on lookup.
		/// </summary>
		public static IDictionary<Guid, TypeOfDay> DayType =
			new Dictionary<Guid, TypeOfDay>()
			{
				{ Guid.Parse("078C9B1E-9312-43EF-B890-E5298DB62827"), TypeOfDay.WorkDayWithSpecificWorkTime },
				{ Guid.Parse("E7A91A43-1156-4CD1-AA35-131783F9980E"), TypeOfDay.Weekend },
				{ Guid.Parse("E0C666AD-A59E-4625-89E6-5E0BF75DAD2A"), TypeOfDay.Weekend },
			};
		/// <summary>
		/// Weekend maps back to one id only, so a copied Weekend day is written with that id
		/// whichever of the two ids it was loaded from. TypeOfDay values absent here throw
		/// KeyNotFoundException when saved.
		/// </summary>
		public static IDictionary<TypeOfDay, Guid> DayTypeReverse =
			new Dictionary<TypeOfDay, Guid>()
			{
				{TypeOfDay.WorkDayWithSpecificWorkTime ,Guid.Parse("078C9B1E-9312-43EF-B890-E5298DB62827")},
				{TypeOfDay.Weekend,  Guid.Parse("E0C666AD-A59E-4625-89E6-5E0BF75DAD2A") }
			};
	}
}
