/*
 * Assigns calendars to contacts through raw Select and Update queries on the platform database.
 * SetCalendarForContacts starts from a calendar entity whose User column holds a SysAdminUnit id.
 * If that unit has a contact, the contact gets the calendar unconditionally. Otherwise the id is
 * treated as a group, and each contact of a member user in it or in any descendant group gets the
 * calendar only if it has none yet. SetCalendarForUserInGroup starts from a user-to-role
 * membership and gives that user's contact the role's calendar, again only when the contact has
 * none. Descendant groups come from walking SysAdminUnit.ParentRoleId level by level.
 */
using System;
using System.Collections.Generic;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;
using BPMSoft.Common;

namespace Talneren.Calendar.BpmCrm
{
	public class CalendarContactUtils
	{
		/// <summary>
		/// The User column value is looked up in SysAdminUnit. A non-empty ContactId sends the
		/// calendar to that one contact, overwriting any calendar it already has; an empty one
		/// sends it to every contact in the unit's group tree.
		/// </summary>
		public static void SetCalendarForContacts(Entity calendar)
		{
			string userColumn = calendar.Schema.Columns.FindByName("User").ColumnValueName;
			Guid userId = calendar.GetTypedColumnValue<Guid>(userColumn);

			Guid contactId = GetContactId(calendar.UserConnection, userId);

			if(contactId != Guid.Empty)
			{
				SetCalendarForContact(calendar.PrimaryColumnValue, contactId, calendar.UserConnection, true);
			} else
			{
				SetCalendarForGroup(calendar.PrimaryColumnValue, userId, calendar.UserConnection);
			}
		}
		/// <summary>
		/// Runs for a SysUserInRole row and does nothing when either the role id or the user id is
		/// Guid.Empty.
		/// </summary>
		public static void SetCalendarForUserInGroup(Entity sysUserInRole)
		{
			string sysRoleColumn = sysUserInRole.Schema.Columns.FindByName("SysRole").ColumnValueName;
			string sysUserColumn = sysUserInRole.Schema.Columns.FindByName("SysUser").ColumnValueName;

			Guid sysRoleId = sysUserInRole.GetTypedColumnValue<Guid>(sysRoleColumn);
			Guid sysUserId = sysUserInRole.GetTypedColumnValue<Guid>(sysUserColumn);

			if(sysRoleId != Guid.Empty && sysUserId != Guid.Empty)
			{
				// The calendar is found by matching the role id against Calendar.UserId; Top(1)
				// keeps a single row if several calendars point at the same role.
				Guid calendarId = GetCalendarIdForUser(sysUserInRole.UserConnection, sysRoleId);
				if(calendarId != Guid.Empty)
				{
					Guid contactId = GetContactId(sysUserInRole.UserConnection, sysUserId);
					if(contactId != Guid.Empty)
					{
						// forceSet stays false here, so a contact that already has a calendar
						// keeps it.
						SetCalendarForContact(calendarId, contactId, sysUserInRole.UserConnection);
					}
				}
			}
		}
		private static void SetCalendarForGroup(Guid calendarId, Guid sysAdminUnitId, UserConnection userConnection)
		{
			ISet<Guid> contacts = GetContactsInGroup(userConnection, sysAdminUnitId);
			foreach(Guid contactId in contacts)
			{
				SetCalendarForContact(calendarId, contactId, userConnection);
			}
		}
		/// <summary>
		/// Collects the distinct contact ids of users who are members of the group or of any
		/// descendant. The HashSet drops repeats when one user belongs to several of these groups,
		/// and empty ContactId values are skipped. GetChildAdminUnits always includes the group
		/// itself, so the IN list is never empty.
		/// </summary>
		private static ISet<Guid> GetContactsInGroup(UserConnection userConnection, Guid sysAdminUnitId)
		{
			List<Guid> userGroups = GetChildAdminUnits(sysAdminUnitId.ToString(), userConnection);
			HashSet<Guid> result = new HashSet<Guid>();
			var select = new Select(userConnection)
				.Column("ContactId")
				.From("SysAdminUnit")
					.InnerJoin("SysUserInRole").On("SysUserInRole", "SysUserId").IsEqual("SysAdminUnit", "Id")
				.Where("SysRoleId").In(Column.Parameters(userGroups)) as Select;
			using(var dbExecutor = userConnection.EnsureDBConnection())
			{
				using(var reader = select.ExecuteReader(dbExecutor))
				{
					while(reader.Read())
					{
						Guid id = reader.GetGuid(0);
						if(id != Guid.Empty)
						{
							result.Add(id);
						}
					}
					reader.Close();
				}
			}

			return result;
		}

		private static void GetChilds(Guid parentRoleId, UserConnection userConnection, List<Guid> groups)
		{
			var select = new Select(userConnection)
				.Column("Id")
				.From("SysAdminUnit")
				.Where("ParentRoleId").IsEqual(Column.Parameter(parentRoleId)) as Select;

			using(var dbExecutor = userConnection.EnsureDBConnection())
			{
				using(var dr = select.ExecuteReader(dbExecutor))
				{
					while(dr.Read())
					{
						groups.Add(DBUtilities.GetColumnValue<Guid>(dr, "Id"));
					}
				}
			}
		}

		/// <summary>
		/// True when the first child Id returned for parentRoleId is non-empty; the walk uses it to
		/// skip the child query for leaf groups.
		/// </summary>
		private static bool IsGroupHaveChild(Guid parentRoleId, UserConnection userConnection)
		{
			var select = new Select(userConnection)
				.Column("Id")
				.From("SysAdminUnit")
				.Where("ParentRoleId").IsEqual(Column.Parameter(parentRoleId)) as Select;
			return select.ExecuteScalar<Guid>() != Guid.Empty;
		}

		/// <summary>
		/// Returns descendants of parentRole at every depth, then parentRole itself last.
		/// parentRole must parse as a Guid, or Guid.Parse throws. Example: G has child A, A has
		/// child B, and B has child C. GetChilds gives groups = [A]. The walk for A queues B, then
		/// C, and stops when i reaches 2, so the result is [A, B, C, G].
		/// </summary>
		public static List<Guid> GetChildAdminUnits(string parentRole, UserConnection userConnection)
		{
			Guid groupId = Guid.Parse(parentRole);
			List<Guid> groups = new List<Guid>();

			List<Guid> childUnits = new List<Guid>();

			GetChilds(groupId, userConnection, groups);
			if(groups.Count > 0)
			{
				foreach(Guid group in groups)
				{
					List<Guid> descendantGroups = new List<Guid>();

					Guid currentGroup;
					int i = 0;
					// Walks descendantGroups as a queue. The first pass loads the children of group; each
					// later pass takes the next queued entry and appends its children. The loop
					// ends once every queued entry has been visited (Count == i).
					do
					{
						if(descendantGroups.Count == 0)
							currentGroup = group;
						else
						{
							i++;
							currentGroup = descendantGroups[i - 1];
						}
						if(IsGroupHaveChild(currentGroup, userConnection))
						{
							GetChilds(currentGroup, userConnection, descendantGroups);
						}
					}
					while(descendantGroups.Count != i);
					// descendantGroups excludes group itself, which is already in groups, so only
					// grandchildren and deeper are added here.
					childUnits.AddRange(descendantGroups);
				}
				groups.AddRange(childUnits);

			}
			groups.Add(groupId);
			return groups;
		}

		/// <summary>
		/// With forceSet, Contact.CalendarId is overwritten. Without it, the update runs only when
		/// the contact's current CalendarId reads as Guid.Empty.
		/// </summary>
		private static void SetCalendarForContact(Guid calendarId, Guid contactId, UserConnection userConnection, bool forceSet = false)
		{
			if(forceSet)
			{
				Update update = new Update(userConnection, "Contact")
					.Set("CalendarId", Column.Parameter(calendarId))
					.Where("Id")
					.IsEqual(Column.Parameter(contactId)) as Update;
				update.Execute();
			} else
			{
				Guid existedCalendarId = GetCalendarIdForContact(userConnection, contactId);
				if(existedCalendarId == Guid.Empty)
				{
					Update update = new Update(userConnection, "Contact")
						.Set("CalendarId", Column.Parameter(calendarId))
						.Where("Id")
						.IsEqual(Column.Parameter(contactId)) as Update;
					update.Execute();
				}
			}
		}

		private static Guid GetCalendarIdForContact(UserConnection userConnection, Guid contactId)
		{
			var select = new Select(userConnection)
				.From("Contact")
				.Column("CalendarId")
				.Where("Id")
				.IsEqual(Column.Parameter(contactId)) as Select;
			return select.ExecuteScalar<Guid>();
		}

		private static Guid GetCalendarIdForUser(UserConnection userConnection, Guid userId)
		{
			var select = new Select(userConnection)
				.Top(1)
				.From("Calendar")
				.Column("Id")
				.Where("UserId")
				.IsEqual(Column.Parameter(userId)) as Select;
			return select.ExecuteScalar<Guid>();
		}
		/// <summary>
		/// Returns the ContactId of a SysAdminUnit row; callers treat Guid.Empty as no contact.
		/// </summary>
		private static Guid GetContactId(UserConnection userConnection, Guid userId)
		{
			var select = new Select(userConnection)
				.From("SysAdminUnit")
				.Column("ContactId")
				.Where("Id")
				.IsEqual(Column.Parameter(userId)) as Select;
			return select.ExecuteScalar<Guid>();
		}
	}
}
