/*
 * Writes timestamped log entries, each followed by a dashed separator line, to a caller's writer,
 * and copies every line of a reader to the console.
 */
using System;
using System.IO;

namespace logging
{
    public class dirAppend
     {                        
       public static void Log(string logMessage, TextWriter w)
       {
           // The leading CRLF starts each entry on a fresh line, even if the file's last line had
           // no line break.
           w.Write("\r\nLog Entry");
           w.WriteLine(":{0}", DateTime.Now.ToLongTimeString() );
           w.WriteLine("  :{0}", logMessage);
           w.WriteLine("-------------------------------");
           // Update the underlying file.
           w.Flush();
       }

       public static void DumpLog(StreamReader r)
       {
           string line;
           while ((line = r.ReadLine()) != null)
           {
               Console.WriteLine(line);
           }
           // Closes the caller's reader, so it cannot be read again after this returns.
           r.Close();
       }

    }
}
