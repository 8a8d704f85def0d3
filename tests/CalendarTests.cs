/*
 * Tests in the "db" collection are not run in parallel with each other. Rows are inserted through
 * the Insert builder and the Entity API over one UserConnection per test instance. They are read
 * back through CalendarStorage or a direct select of Contact.CalendarId. Every row gets a new Guid
 * and none is deleted here, so each test reaches only its own rows, through the ids it holds.
 * Expected times in the work-hour tests are counted by hand from each case's periods and off days.
 */
using System;
using System.Linq;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;
using Talneren.Calendar.BpmCrm;
using Talneren.Calendar.Core;
using Xunit;

/// <summary>
/// Calendars (parts 011 + 012): the rules of CalendarUtils on a calendar built in memory, and
/// loading, copying and giving calendars to contacts on the PostgreSQL named by TALNEREN_DB.
/// </summary>
[Collection("db")]
public class CalendarTests
{
    private static readonly Guid WorkDayType = Guid.Parse("078C9B1E-9312-43EF-B890-E5298DB62827");
    private static readonly Guid WeekendType = Guid.Parse("E0C666AD-A59E-4625-89E6-5E0BF75DAD2A");
    private static readonly Guid HolidayType = Guid.Parse("E7A91A43-1156-4CD1-AA35-131783F9980E");

    /// <summary>
    /// Built for every test but opened only when a test reads or writes rows.
    /// </summary>
    private readonly UserConnection _uc = new UserConnection(Environment.GetEnvironmentVariable("TALNEREN_DB"));

    /// <summary>
    /// Invariant culture makes the parse of the test strings independent of the machine's culture.
    /// </summary>
    private static DateTime At(string text) => DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Monday to Friday 9-13 and 14-18, weekends off; Wednesday 2025-01-15 is a holiday and
    /// Saturday 2025-01-11 a working day from 10 to 12.
    /// </summary>
    private static Talneren.Calendar.BpmCrm.Calendar InMemory()
    {
        var calendar = new Talneren.Calendar.BpmCrm.Calendar(Guid.NewGuid());
        // All seven DayOfWeek values are covered, so every day gets an entry; weekend days get no
        // work periods.
        foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
        {
            bool weekend = d == DayOfWeek.Saturday || d == DayOfWeek.Sunday;
            var day = new DayInCalendar { DayOfWeek = d, Type = weekend ? TypeOfDay.Weekend : TypeOfDay.WorkDayWithSpecificWorkTime };
            if (!weekend)
            {
                day.WorkPeriods.Add(new DayWorkPeriod(TimeSpan.FromHours(9), TimeSpan.FromHours(13)));
                day.WorkPeriods.Add(new DayWorkPeriod(TimeSpan.FromHours(14), TimeSpan.FromHours(18)));
            }
            calendar.Days.Add(day);
        }
        // A weekend-typed off day on a weekday is how the holiday is given; the third AddWorkHours
        // case expects it to override that Wednesday's regular periods.
        calendar.OffDays.Add(new DayOff { Date = At("2025-01-15"), Type = TypeOfDay.Weekend });
        var saturday = new DayOff { Date = At("2025-01-11"), Type = TypeOfDay.WorkDayWithSpecificWorkTime };
        saturday.WorkPeriods.Add(new DayWorkPeriod(TimeSpan.FromHours(10), TimeSpan.FromHours(12)));
        calendar.OffDays.Add(saturday);
        return calendar;
    }

    /// <summary>
    /// Traces: Monday 12:00 plus 2 counts 12-13, skips the break and ends at 15:00. Tuesday 17:00
    /// plus 3 counts 17-18, skips the Wednesday holiday and ends Thursday 11:00. Friday 16:00 plus
    /// 6 counts 16-18, Saturday 10-12 and Monday 9-11.
    /// </summary>
    [Theory]
    [InlineData("2025-01-13 07:00", 2, "2025-01-13 11:00")] // before opening: from the first period
    [InlineData("2025-01-13 12:00", 2, "2025-01-13 15:00")] // over the lunch break
    [InlineData("2025-01-14 17:00", 3, "2025-01-16 11:00")] // the holiday Wednesday is skipped
    [InlineData("2025-01-10 16:00", 6, "2025-01-13 11:00")] // the working Saturday's 10-12 counts, Sunday not
    public void AddWorkHoursFollowsWorkPeriodsAndOffDays(string start, double hours, string expected)
    {
        Assert.Equal(At(expected), new CalendarUtils(InMemory()).AddWorkHours(At(start), hours));
    }

    /// <summary>
    /// Timeout makes a calculation that never ends fail after ten seconds instead of hanging the
    /// run. xUnit enforces Timeout only on async tests, hence the Task.Run wrapper.
    /// </summary>
    [Fact(Timeout = 10000)]
    public async System.Threading.Tasks.Task NoWorkDaysCountsEachDayToElevenPm()
    {
        var calendar = new CalendarUtils(new Talneren.Calendar.BpmCrm.Calendar(Guid.NewGuid()));
        // An empty calendar counts each day from midnight to 23:00. From 10:00 to 23:00 gives 13
        // hours, and the remaining 7 end at 07:00 the next day.
        Assert.Equal(At("2025-01-14 07:00"), await System.Threading.Tasks.Task.Run(() => calendar.AddWorkHours(At("2025-01-13 10:00"), 20)));
    }

    /// <summary>
    /// Inserts one row with a new Id and the given column values, all sent as query parameters, and
    /// returns the Id so other rows can refer to it.
    /// </summary>
    private Guid Row(string table, params (string Column, object Value)[] values)
    {
        Guid id = Guid.NewGuid();
        var insert = new Insert(_uc).Into(table).Set("Id", Column.Parameter(id));
        foreach (var v in values)
        {
            insert.Set(v.Column, Column.Parameter(v.Value));
        }
        insert.Execute();
        return id;
    }

    private Guid Day(Guid calendarId, string dayOfWeekId, Guid typeId, params int[] hours)
    {
        Guid id = Row("DayInCalendar", ("CalendarId", calendarId), ("DayOfWeekId", Guid.Parse(dayOfWeekId)), ("DayTypeId", typeId));
        // hours holds pairs of from and to hours, giving one WorkingTimeInterval row per pair. An
        // odd count reads past the array, and an empty one leaves the day with no intervals.
        for (int i = 0; i < hours.Length; i += 2)
        {
            Row("WorkingTimeInterval", ("DayInCalendarId", id), ("From", TimeSpan.FromHours(hours[i])), ("To", TimeSpan.FromHours(hours[i + 1])));
        }
        return id;
    }

    /// <summary>
    /// A calendar row with Friday 9-18, Sunday a weekend, and Saturday 2025-01-11 worked 10-12.
    /// </summary>
    private Guid StoredCalendar()
    {
        Guid calendarId = Row("Calendar", ("Name", "Test"));
        Day(calendarId, "E9DBB6CB-A7BF-4C22-A5A3-186FD3E3F99C", WorkDayType, 9, 18);
        // Stored with the holiday type and no intervals; the copy test expects it to load as a
        // non-working day.
        Day(calendarId, "83B2C5F1-984B-487A-BD5E-0E79287A092D", HolidayType);
        // The off day uses the work-day type and gets its interval through DayOffId instead of
        // DayInCalendarId.
        Guid offDay = Row("DayOff", ("CalendarId", calendarId), ("Date", At("2025-01-11")), ("DayTypeId", WorkDayType));
        Row("WorkingTimeInterval", ("DayOffId", offDay), ("From", TimeSpan.FromHours(10)), ("To", TimeSpan.FromHours(12)));
        return calendarId;
    }

    [Fact]
    public void LoadedCalendarAddsWorkHours()
    {
        ICalendar calendar = new CalendarStorage(_uc).Load(StoredCalendar());
        // Friday 16:00 plus 3: 16-18 gives two hours, and the worked Saturday's 10-11 gives the
        // third.
        Assert.Equal(At("2025-01-11 11:00"), new CalendarUtils(calendar).AddWorkHours(At("2025-01-10 16:00"), 3));
    }

    [Theory]
    [InlineData("424E49A3-1DB9-47CB-95D2-6AF06F64614F", new[] { 14, 18, 9, 13 }, "2025-01-13 07:00", "2025-01-13 11:00")] // Monday, before opening: the earliest period, whatever the row order
    [InlineData("E9DBB6CB-A7BF-4C22-A5A3-186FD3E3F99C", new[] { 9, 13, 14, 18 }, "2025-01-10 19:00", "2025-01-17 11:00")] // after the only work day ends: the same day a week later
    public void OneStoredWorkDayAddsWorkHours(string dayOfWeekId, int[] hours, string start, string expected)
    {
        Guid calendarId = Row("Calendar", ("Name", "Test"));
        Day(calendarId, dayOfWeekId, WorkDayType, hours);
        ICalendar calendar = new CalendarStorage(_uc).Load(calendarId);
        Assert.Equal(At(expected), new CalendarUtils(calendar).AddWorkHours(At(start), 2));
    }

    [Fact]
    public void CopyGivesTargetSameDaysAndIntervals()
    {
        var storage = new CalendarStorage(_uc);
        ICalendar source = storage.Load(StoredCalendar());
        Guid targetId = Row("Calendar", ("Name", "Copy"));
        storage.CopyCalendar(source, new Talneren.Calendar.BpmCrm.Calendar(targetId));
        ICalendar target = storage.Load(targetId);
        // Days are sorted by DayOfWeek, which puts Sunday first, and off days keep their load
        // order. Types are folded by Kind. A day with no periods leaves a trailing space, as the
        // expected string shows.
        string Describe(ICalendar c) => string.Join(";", c.Days.OrderBy(d => d.DayOfWeek)
            .Select(d => d.DayOfWeek + " " + Kind(d.Type) + " " + string.Join(",", d.WorkPeriods.Select(p => p.Start + "-" + p.End)))
            .Concat(c.OffDays.Select(d => d.Date.ToString("yyyy-MM-dd") + " " + Kind(d.Type) + " " +
                string.Join(",", d.WorkPeriods.Select(p => p.Start + "-" + p.End)))));
        Assert.Equal("Sunday Off ;Friday Work 09:00:00-18:00:00;2025-01-11 Work 10:00:00-12:00:00", Describe(target));
        // Comparing against the source as well shows that the copy keeps what Load read, not only
        // the values StoredCalendar wrote.
        Assert.Equal(Describe(source), Describe(target));
    }

    /// <summary>
    /// Only TypeOfDay.Work reads as Work; every other type reads as Off.
    /// </summary>
    private static string Kind(TypeOfDay type) => type == TypeOfDay.Work ? "Work" : "Off";

    private Guid Contact(Guid calendarId = default)
    {
        // A default id stores a null CalendarId; the cast to object lets the conditional hold both
        // null and a Guid.
        return Row("Contact", ("Name", "Test"), ("CalendarId", calendarId == Guid.Empty ? null : (object)calendarId));
    }

    private Guid User(Guid contactId, params Guid[] roles)
    {
        // A user is a SysAdminUnit row linked to its contact; each role adds one SysUserInRole
        // row.
        Guid userId = Row("SysAdminUnit", ("Name", "User"), ("ContactId", contactId));
        foreach (Guid role in roles)
        {
            Row("SysUserInRole", ("SysUserId", userId), ("SysRoleId", role));
        }
        return userId;
    }

    private Guid Role(Guid parentId = default)
    {
        // Roles are SysAdminUnit rows too; ParentRoleId builds the role tree and is null at the
        // top.
        return Row("SysAdminUnit", ("Name", "Role"), ("ParentRoleId", parentId == Guid.Empty ? null : (object)parentId));
    }

    private Guid CalendarOf(Guid contactId)
    {
        // The role test expects Guid.Empty for a contact whose CalendarId stayed null.
        return new Select(_uc).Column("CalendarId").From("Contact").Where("Id").IsEqual(Column.Parameter(contactId)).ExecuteScalar<Guid>();
    }

    /// <summary>
    /// Saves a Calendar record of the user or role and calls the handler as the platform does.
    /// </summary>
    private Guid SaveCalendar(Guid userId)
    {
        Entity calendar = _uc.EntitySchemaManager.GetInstanceByName("Calendar").CreateEntity(_uc);
        calendar.SetColumnValue("Name", "Test");
        calendar.SetColumnValue("UserId", userId);
        // Save gives the record a new Id, since none was set, before the handler runs; that Id is
        // then read back as the return value.
        calendar.Save();
        CalendarContactUtils.SetCalendarForContacts(calendar);
        return calendar.PrimaryColumnValue;
    }

    [Fact]
    public void OwnersContactAlwaysGetsTheCalendar()
    {
        // The contact already has another calendar, and saving the user's calendar must replace
        // it.
        Guid contact = Contact(Row("Calendar", ("Name", "Old")));
        Guid calendarId = SaveCalendar(User(contact));
        Assert.Equal(calendarId, CalendarOf(contact));
    }

    [Fact]
    public void ContactsOfRoleAndSubRolesGetTheCalendarWhereTheyHaveNone()
    {
        // child and grandChild sit below role; other is outside that tree.
        Guid role = Role(), child = Role(role), grandChild = Role(child), other = Role();
        Guid old = Row("Calendar", ("Name", "Old"));
        Guid inRole = Contact(), inGrandChild = Contact(), withCalendar = Contact(old), inOther = Contact();
        User(inRole, role);
        User(inGrandChild, grandChild);
        User(withCalendar, child);
        User(inOther, other);
        Guid calendarId = SaveCalendar(role);
        Assert.Equal(calendarId, CalendarOf(inRole));
        Assert.Equal(calendarId, CalendarOf(inGrandChild));
        // A contact that already has a calendar keeps it even inside the tree, and the contact of
        // the unrelated role gets none.
        Assert.Equal(old, CalendarOf(withCalendar));
        Assert.Equal(Guid.Empty, CalendarOf(inOther));
    }

    [Fact]
    public void UserAddedToRoleGetsTheRolesCalendar()
    {
        Guid role = Role();
        // The role's calendar is inserted directly, so no handler has run for it; only
        // SetCalendarForUserInGroup can give it to the contact.
        Guid calendarId = Row("Calendar", ("Name", "Role"), ("UserId", role));
        Guid contact = Contact();
        Guid userId = User(contact);
        Entity userInRole = _uc.EntitySchemaManager.GetInstanceByName("SysUserInRole").CreateEntity(_uc);
        userInRole.SetColumnValue("SysUserId", userId);
        userInRole.SetColumnValue("SysRoleId", role);
        userInRole.Save();
        CalendarContactUtils.SetCalendarForUserInGroup(userInRole);
        Assert.Equal(calendarId, CalendarOf(contact));
    }
}
