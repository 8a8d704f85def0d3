using System;
using System.IO;
using logging;

/// <summary>
/// log &lt;log file&gt; &lt;message&gt;: appends an entry, then prints the whole log.
/// </summary>
static class LoggingExample
{
    public static int Log(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: log <log file> <message>");
            return 1;
        }
        using (StreamWriter w = File.AppendText(args[0]))
        {
            dirAppend.Log(args[1], w);
        }
        dirAppend.DumpLog(new StreamReader(args[0]));
        return 0;
    }
}
