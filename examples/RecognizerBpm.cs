using System;
using System.Collections.Generic;
using System.IO;
using BPMSoft.Core;
using Talneren.Recognizer.Bpm;
using Talneren.Recognizer.Core;

/// <summary>
/// Plays the host platform on a file upload for the recognizer (part 003 with 002): the facts are
/// matched against the Account and DocumentType rows of the database named by TALNEREN_DB.
/// </summary>
static class RecognizerBpmExample
{
    /// <summary>
    /// recognize-upload &lt;file&gt;: prints the recognized company and document type.
    /// </summary>
    public static int Recognize(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: recognize-upload <file.docx>");
            return 1;
        }
        using (var stream = System.IO.File.OpenRead(args[0]))
        {
            IDictionary<string, object> facts = new FileInfoExtractor(Program.Connect()).GetInfo(Path.GetFileName(args[0]), stream);
            foreach (var fact in facts)
            {
                var value = (LookupValue)fact.Value;
                Console.WriteLine("{0}: {1} ({2})", fact.Key, value.Name.Trim(), value.Id);
            }
            if (facts.Count == 0)
            {
                Console.WriteLine("no facts");
            }
        }
        return 0;
    }
}
