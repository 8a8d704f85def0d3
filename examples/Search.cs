using System;
using System.IO;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using Newtonsoft.Json;
using Talneren.Search;

/// <summary>
/// Plays the host platform for the full-text search of section files (part 005) on the database
/// named by TALNEREN_DB.
/// </summary>
static class SearchExample
{
    /// <summary>
    /// search-attach &lt;section&gt; &lt;record name&gt; &lt;file&gt;: adds a section record with the
    /// file attached, as an upload does, and hands the file to the engine for its text.
    /// </summary>
    public static int Attach(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: search-attach <section> <record name> <file>");
            return 1;
        }
        UserConnection userConnection = Program.Connect();
        string fileTable = args[0] == "Lead" ? "FileLead" : args[0] + "File";
        Guid recordId = Guid.NewGuid();
        Guid fileId = Guid.NewGuid();
        byte[] data = File.ReadAllBytes(args[2]);
        new Insert(userConnection).Into(args[0]).Set("Id", Column.Parameter(recordId))
            .Set("Name", Column.Parameter(args[1])).Execute();
        new Insert(userConnection).Into(fileTable).Set("Id", Column.Parameter(fileId))
            .Set("Name", Column.Parameter(Path.GetFileName(args[2]))).Set("Data", Column.Parameter(data))
            .Set("Size", Column.Parameter(data.Length))
            .Set("TypeId", Column.Parameter(Guid.Parse("529bc2f8-0ee0-df11-971b-001d60e938c6")))
            .Set(args[0] + "Id", Column.Parameter(recordId)).Execute();
        new BpmFullTextSearchEngine(userConnection).FillTextColumn(fileId, fileTable);
        Console.WriteLine("record " + recordId + ", file " + fileId);
        return 0;
    }

    /// <summary>
    /// search-settings &lt;section&gt; &lt;settings.json&gt;: saves the section's settings, which sets
    /// up (or removes) the indexing of its files.
    /// </summary>
    public static int SaveSettings(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: search-settings <section> <settings.json>");
            return 1;
        }
        SearchSettingStorage.SaveSettings(args[0], File.ReadAllText(args[1]), Program.Connect());
        Console.WriteLine("saved search settings of " + args[0]);
        return 0;
    }

    /// <summary>
    /// search &lt;query&gt; &lt;section&gt; [count]: searches the files of the enabled sections and
    /// prints the global-search JSON and its groups.
    /// </summary>
    public static int Search(string[] args)
    {
        if (args.Length != 2 && args.Length != 3)
        {
            Console.Error.WriteLine("usage: search <query> <section> [count]");
            return 1;
        }
        int count = args.Length == 3 ? int.Parse(args[2]) : 10;
        SearchResult result = new BpmFullTextSearchEngine(Program.Connect()).Search(args[0], args[1], count);
        Console.WriteLine(JsonConvert.SerializeObject(GlobalSearchResultConverter.Convert(result), Formatting.Indented));
        Console.WriteLine(JsonConvert.SerializeObject(GlobalSearchResultConverter.GetGroupedSections(result, args[1]), Formatting.Indented));
        return 0;
    }
}
