/*
 * Reads the first command-line argument as a subcommand name and hands the remaining arguments to
 * the matching example handler, whose return value becomes the process exit code. A missing or
 * unknown subcommand prints a message to standard error and exits with 1. Connect gives handlers
 * such as the search and recognize-upload examples a platform connection built from the
 * TALNEREN_DB environment variable.
 */
using System;
using System.Linq;

/// <summary>
/// Plays the caller's (or the host platform's) part for each library: one subcommand per job,
/// on input given on the command line or in files.
/// </summary>
static partial class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Examples <subcommand> [arguments]; see README.md");
            return 1;
        }
        // The subcommand name is dropped so each handler sees only its own arguments: "search foo
        // Lead 5" passes {"foo", "Lead", "5"}.
        string[] rest = args.Skip(1).ToArray();
        // Matching is exact and case-sensitive, so "Search" falls through to the default branch.
        switch (args[0])
        {
            case "recognize": return RecognizerCoreExample.Recognize(rest);
            case "bookmarks": return WordUtilExample.BookMarks(rest);
            case "url": return WordUtilExample.Url(rest);
            case "upload-result": return UploadResultExample.Read(rest);
            case "verify-signature": return SignatureExample.Verify(rest);
            case "m4d-compare": return SignatureExample.CompareM4D(rest);
            case "log": return LoggingExample.Log(rest);
            case "xlsx-cell": return OpenXmlExample.Cell(rest);
            case "xlsx-setcell": return OpenXmlExample.SetCell(rest);
            case "pptx-slides": return OpenXmlExample.Slides(rest);
            case "numerator-save": return NumeratorExample.Save(rest);
            case "numerator-insert": return NumeratorExample.Insert(rest);
            case "approval-sequential": return ApprovalExample.Sequential(rest);
            case "approval-parallel": return ApprovalExample.Parallel(rest);
            case "calendar-add-hours": return CalendarExample.AddHours(rest);
            case "calendar-copy": return CalendarExample.Copy(rest);
            case "calendar-save": return CalendarExample.Save(rest);
            case "user-in-role": return CalendarExample.UserInRole(rest);
            case "recognize-upload": return RecognizerBpmExample.Recognize(rest);
            case "search-attach": return SearchExample.Attach(rest);
            case "search-settings": return SearchExample.SaveSettings(rest);
            case "search": return SearchExample.Search(rest);
            // An unknown name gets the same exit code, 1, as a call with no arguments.
            default:
                Console.Error.WriteLine("unknown subcommand: " + args[0]);
                return 1;
        }
    }

    /// <summary>
    /// The host's connection to the platform database named by the TALNEREN_DB setting.
    /// </summary>
    internal static BPMSoft.Core.UserConnection Connect()
    {
        string connectionString = Environment.GetEnvironmentVariable("TALNEREN_DB");
        // An unset or empty variable throws here instead of giving a connection, so a handler that
        // calls Connect fails before touching the database.
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new InvalidOperationException("set TALNEREN_DB to the PostgreSQL connection string");
        }
        return new BPMSoft.Core.UserConnection(connectionString);
    }
}
