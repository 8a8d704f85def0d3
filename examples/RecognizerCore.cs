/*
 * Runs the recognizer on one local file and prints each fact it finds, matched against company and
 * document-type names given on the command line. Only .docx has a text extractor in the map. Each
 * rule gets its candidates from Lookups, and each fact's value is cast to LookupValue to print its
 * Name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talneren.Recognizer.Core;
using Talneren.Recognizer.Core.Extractors;
using Talneren.Recognizer.Core.Rules;

/// <summary>
/// recognize &lt;file&gt; &lt;companies, ';'-separated&gt; &lt;document types, ';'-separated&gt;
/// </summary>
static class RecognizerCoreExample
{
    public static int Recognize(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: recognize <file> <company;company...> <type;type...>");
            return 1;
        }
        var extractor = new InfoExtractor(new Dictionary<string, ITextExtractor> { { ".docx", new WordExtractor() } },
            new TextProcessor(new List<IRule> { new AccountRule(Lookups(args[1])), new DocumentTypeRule(Lookups(args[2])) }));
        using (var stream = System.IO.File.OpenRead(args[0]))
        {
            var facts = extractor.GetInfo(new Talneren.Recognizer.Core.File(Path.GetFileName(args[0]), stream));
            foreach (var fact in facts)
            {
                Console.WriteLine("{0}: {1}", fact.Key, ((LookupValue)fact.Value).Name);
            }
            if (facts.Count == 0)
            {
                Console.WriteLine("no facts");
            }
        }
        return 0;
    }

    /// <summary>
    /// Empty pieces are dropped, so "A;;B;" gives two lookups, and each gets a new random Id.
    /// </summary>
    static IList<LookupValue> Lookups(string names) =>
        names.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(n => new LookupValue { Id = Guid.NewGuid(), Name = n }).ToList();
}
