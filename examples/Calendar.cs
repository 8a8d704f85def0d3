using System;
using System.Data;
using System.Globalization;
using System.Linq;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using BPMSoft.Core.Entities;
using Talneren.Calendar.BpmCrm;
using Talneren.Calendar.Core;

/// <summary>
/// Plays the host platform for the calendars (parts 011 + 012) on the database named by TALNEREN_DB.
/// </summary>
static class CalendarExample
{
    /// <summary>
    /// calendar-add-hours &lt;calendar id&gt; &lt;start&gt; &lt;hours&gt;: loads the calendar and prints the
    /// date the work hours end.
    /// </summary>
    public static int AddHours(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: calendar-add-hours <calendar id> <start, e.g. \"2025-01-10 16:00\"> <hours>");
            return 1;
        }
        ICalendar calendar = new CalendarStorage(Program.Connect()).Load(Guid.Parse(args[0]));
        DateTime end = new CalendarUtils(calendar).AddWorkHours(DateTime.Parse(args[1], CultureInfo.InvariantCulture),
            double.Parse(args[2], CultureInfo.InvariantCulture));
        Console.WriteLine(end.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
        return 0;
    }

    /// <summary>
    /// calendar-copy &lt;source calendar id&gt; &lt;target calendar id&gt;: copies the days, off days and
    /// intervals into the target and prints the target's days after.
    /// </summary>
    public static int Copy(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: calendar-copy <source calendar id> <target calendar id>");
            return 1;
        }
        var storage = new CalendarStorage(Program.Connect());
        storage.CopyCalendar(storage.Load(Guid.Parse(args[0])), new Talneren.Calendar.BpmCrm.Calendar(Guid.Parse(args[1])));
        ICalendar target = storage.Load(Guid.Parse(args[1]));
        foreach (IDayInCalendar day in target.Days.OrderBy(d => d.DayOfWeek))
        {
            Console.WriteLine("{0}: {1} {2}", day.DayOfWeek, Kind(day.Type), Periods(day.WorkPeriods));
        }
        foreach (IOffDay day in target.OffDays.OrderBy(d => d.Date))
        {
            Console.WriteLine("{0:yyyy-MM-dd}: {1} {2}", day.Date, Kind(day.Type), Periods(day.WorkPeriods));
        }
        return 0;
    }

    private static string Kind(TypeOfDay type) => type == TypeOfDay.Work ? "work" : "off";

    private static string Periods(System.Collections.Generic.IList<DayWorkPeriod> periods) =>
        string.Join(", ", periods.OrderBy(p => p.Start).Select(p => p.Start.ToString(@"hh\:mm") + "-" + p.End.ToString(@"hh\:mm")));

    /// <summary>
    /// calendar-save &lt;name&gt; &lt;user or role id&gt;: saves a Calendar record as the platform does,
    /// calls the handler the platform calls on saving it, and prints the contacts with this calendar.
    /// </summary>
    public static int Save(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: calendar-save <name> <user or role id>");
            return 1;
        }
        UserConnection uc = Program.Connect();
        Entity calendar = uc.EntitySchemaManager.GetInstanceByName("Calendar").CreateEntity(uc);
        calendar.SetColumnValue("Name", args[0]);
        calendar.SetColumnValue("UserId", Guid.Parse(args[1]));
        calendar.Save();
        CalendarContactUtils.SetCalendarForContacts(calendar);
        Console.WriteLine("calendar {0} ({1}), contacts with it:", args[0], calendar.PrimaryColumnValue);
        var select = new Select(uc).Column("Id").From("Contact").Where("CalendarId").IsEqual(Column.Parameter(calendar.PrimaryColumnValue));
        using (var dbExecutor = uc.EnsureDBConnection())
        using (IDataReader reader = select.ExecuteReader(dbExecutor))
        {
            while (reader.Read())
            {
                PrintContact(uc, reader.GetGuid(0));
            }
        }
        return 0;
    }

    /// <summary>
    /// user-in-role &lt;user id&gt; &lt;role id&gt;: adds the user to the role as the platform does, calls
    /// the handler the platform calls on it, and prints the calendar of the user's contact.
    /// </summary>
    public static int UserInRole(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: user-in-role <user id> <role id>");
            return 1;
        }
        UserConnection uc = Program.Connect();
        Entity userInRole = uc.EntitySchemaManager.GetInstanceByName("SysUserInRole").CreateEntity(uc);
        userInRole.SetColumnValue("SysUserId", Guid.Parse(args[0]));
        userInRole.SetColumnValue("SysRoleId", Guid.Parse(args[1]));
        userInRole.Save();
        CalendarContactUtils.SetCalendarForUserInGroup(userInRole);
        PrintContact(uc, new Select(uc).Column("ContactId").From("SysAdminUnit").Where("Id")
            .IsEqual(Column.Parameter(Guid.Parse(args[0]))).ExecuteScalar<Guid>());
        return 0;
    }

    private static void PrintContact(UserConnection uc, Guid contactId)
    {
        string name;
        Guid calendarId;
        var select = new Select(uc).Column("Name").Column("CalendarId").From("Contact").Where("Id").IsEqual(Column.Parameter(contactId));
        using (var dbExecutor = uc.EnsureDBConnection())
        using (IDataReader reader = select.ExecuteReader(dbExecutor))
        {
            if (!reader.Read())
            {
                Console.WriteLine("no contact");
                return;
            }
            name = reader.GetString(0);
            calendarId = reader.IsDBNull(1) ? Guid.Empty : reader.GetGuid(1);
        }
        string calendar = new Select(uc).Column("Name").From("Calendar").Where("Id").IsEqual(Column.Parameter(calendarId)).ExecuteScalar<string>();
        Console.WriteLine("contact {0} ({1}): {2}", name, contactId, calendarId == Guid.Empty ? "no calendar" : calendar + " (" + calendarId + ")");
    }
}
