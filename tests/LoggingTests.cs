/*
 * Two log calls, each through its own append writer on one temp file, must both be printed in
 * order by the dump; console output is captured to a string for the checks.
 */
using System;
using System.IO;
using logging;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void LogAppendsEntryAndDumpLogPrintsIt()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "log.txt");
        using (var w = File.AppendText(path)) { dirAppend.Log("first", w); }
        using (var w = File.AppendText(path)) { dirAppend.Log("second", w); }
        var output = new StringWriter();
        var old = Console.Out;
        Console.SetOut(output);
        try { dirAppend.DumpLog(new StreamReader(path)); } finally { Console.SetOut(old); }
        var text = output.ToString();
        // Split gives one piece more than there are matches, so two entries give three pieces.
        Assert.Equal(2, text.Split("Log Entry:").Length - 1);
        Assert.True(text.IndexOf("  :first") < text.IndexOf("  :second"));
        Assert.Contains("-------------------------------", text);
    }
}
