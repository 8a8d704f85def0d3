/*
 * Builds throwaway PostgreSQL tables for a section and its file table, fills the file table with
 * text, Word, Excel and PDF files, and turns full-text indexing on and off through
 * SearchSettingStorage. The tests then read the generated Text column, query
 * BpmFullTextSearchEngine and pass its results through GlobalSearchResultConverter. Files are
 * inserted before the settings are saved, so enabling must index rows that already exist. The "db"
 * collection keeps these tests from running in parallel with other tests in that collection.
 * Scalar bypasses the UserConnection and runs catalog queries on a separate Npgsql connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Talneren.Search;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;
using Column = BPMSoft.Core.DB.Column;

/// <summary>
/// Full-text search of section files (part 005) on the PostgreSQL named by TALNEREN_DB. Each test
/// makes its own section table and file table, and removes them and their settings row after.
/// </summary>
[Collection("db")]
public class SearchTests : IDisposable
{
    /// <summary>
    /// Written into TypeId of every added file; the converter test expects it back unchanged as the
    /// Type lookup value.
    /// </summary>
    private const string FileTypeId = "529bc2f8-0ee0-df11-971b-001d60e938c6";
    private readonly UserConnection _uc = new UserConnection(Environment.GetEnvironmentVariable("TALNEREN_DB"));
    /// <summary>
    /// Twelve hex characters of a new Guid give each test instance its own table names. The trigger
    /// and dictionary names checked later are built from this name as well.
    /// </summary>
    private readonly string _section = "SrchTest" + Guid.NewGuid().ToString("N").Substring(0, 12);
    private readonly Guid _recordId = Guid.NewGuid();

    public SearchTests()
    {
        // Identifiers are quoted so PostgreSQL keeps their mixed case; the Select and Insert
        // builders refer to the same names.
        Sql($"CREATE TABLE \"{_section}\" (\"Id\" uuid PRIMARY KEY, \"Name\" text)");
        // The column named after the section links each file to its record; the tests expect each
        // hit's Parent to be the record this column points to.
        Sql($"CREATE TABLE \"{_section}File\" (\"Id\" uuid PRIMARY KEY, \"Name\" text, \"Data\" bytea, \"Size\" integer, " +
            $"\"TypeId\" uuid, \"SysFileStorageId\" uuid, \"{_section}Id\" uuid REFERENCES \"{_section}\"(\"Id\"))");
        // "Contract 7" is the display value the tests later expect for the file's parent.
        new Insert(_uc).Into(_section).Set("Id", Column.Parameter(_recordId)).Set("Name", Column.Parameter("Contract 7")).Execute();
    }

    public void Dispose()
    {
        // Settings are switched off before the drops so the indexing objects that enabling added
        // are removed first. The file table is dropped before the section table because its column
        // references it.
        SaveSettings(false);
        Scalar("DELETE FROM \"SmrSearchSettings\" WHERE \"Name\" = $1", _section);
        Sql($"DROP TABLE \"{_section}File\"");
        Sql($"DROP TABLE \"{_section}\"");
    }

    private void Sql(string text) => new CustomQuery(_uc, text).Execute();

    /// <summary>
    /// Each call opens its own connection and binds the values in order to $1, $2 and so on. It
    /// returns the first column of the first row, so count(*) arrives as a long.
    /// </summary>
    private static object Scalar(string text, params object[] values)
    {
        using var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("TALNEREN_DB"));
        connection.Open();
        using var command = new NpgsqlCommand(text, connection);
        foreach (object value in values)
        {
            command.Parameters.Add(new NpgsqlParameter { Value = value });
        }
        return command.ExecuteScalar();
    }

    /// <summary>
    /// The settings travel as JSON with the stop list "the, a". The language code defaults to
    /// "1033"; the last test shows that a code with no language row leaves files unindexed.
    /// </summary>
    private void SaveSettings(bool isEnabled, string languageCode = "1033") =>
        SearchSettingStorage.SaveSettings(_section, JsonConvert.SerializeObject(new SearchSettings
            { SchemaName = _section, LanguageCode = languageCode, StopList = "the, a", IsEnabled = isEnabled }), _uc);

    /// <summary>
    /// Size is the byte length of data. SysFileStorageId is left null.
    /// </summary>
    private Guid AddFile(string name, byte[] data)
    {
        Guid id = Guid.NewGuid();
        new Insert(_uc).Into(_section + "File").Set("Id", Column.Parameter(id)).Set("Name", Column.Parameter(name))
            .Set("Data", Column.Parameter(data)).Set("Size", Column.Parameter(data.Length))
            .Set("TypeId", Column.Parameter(Guid.Parse(FileTypeId))).Set(_section + "Id", Column.Parameter(_recordId)).Execute();
        return id;
    }

    /// <summary>
    /// count is passed to the engine as the hit limit, and only hits whose SchemaName is this
    /// section are kept.
    /// </summary>
    private List<Result> Search(string word, int count = 100) =>
        new BpmFullTextSearchEngine(_uc).Search(word, _section, count).Results.Where(r => r.SchemaName == _section).ToList();

    private string ColumnNames() =>
        (string)Scalar("SELECT string_agg(column_name, ',') FROM information_schema.columns WHERE table_name = $1", _section + "File");

    /// <summary>
    /// Cells are appended from the last shared string to the first, so for ("Price list",
    /// "apricots") the row holds cell "1" and then cell "0". The text therefore only shows up if
    /// extraction resolves the shared-string indexes.
    /// </summary>
    private static byte[] Xlsx(params string[] sharedStrings)
    {
        var ms = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(ms, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
        {
            WorkbookPart workbook = doc.AddWorkbookPart();
            workbook.Workbook = new Workbook(new Sheets(new Sheet { Id = "rId1", SheetId = 1, Name = "Sheet1" }));
            workbook.AddNewPart<SharedStringTablePart>().SharedStringTable =
                new SharedStringTable(sharedStrings.Select(s => new SharedStringItem(new Text(s))));
            var row = new Row { RowIndex = 1 };
            for (int i = sharedStrings.Length - 1; i >= 0; i--)
            {
                row.Append(new Cell { DataType = CellValues.SharedString, CellValue = new CellValue(i.ToString()) });
            }
            workbook.AddNewPart<WorksheetPart>("rId1").Worksheet = new Worksheet(new SheetData(row));
        }
        // The package is written into the stream when the document is disposed, which is why
        // ToArray comes after the using block.
        return ms.ToArray();
    }

    private static byte[] Pdf(string text)
    {
        var builder = new PdfDocumentBuilder();
        PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
        builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(40, 700), font);
        return builder.Build();
    }

    [Fact]
    public void EnabledSettingsIndexEachFormat_SearchFindsFileWithItsRecord_AndConverterGivesJson()
    {
        // Each key is the word expected in that file's extracted text. "letter.v2.docx" has two
        // dots in its name.
        var files = new Dictionary<string, Guid>
        {
            { "plums", AddFile("notes.txt", Encoding.UTF8.GetBytes("Deliver the plums on Monday")) },
            { "walnuts", AddFile("letter.v2.docx", RecognizerTests.Docx("Order of walnuts").ToArray()) },
            { "apricots", AddFile("prices.xlsx", Xlsx("Price list", "apricots")) },
            { "cherries", AddFile("scan.pdf", Pdf("Invoice for cherries")) }
        };
        SaveSettings(true);

        foreach (KeyValuePair<string, Guid> file in files)
        {
            // Text is read straight from the file table; the column is only there once indexing is
            // enabled.
            string text = new Select(_uc).Column("Text").From(_section + "File").Where("Id")
                .IsEqual(Column.Parameter(file.Value)).ExecuteScalar<string>();
            Assert.Contains(file.Key, text);
            // Exactly one hit per word. The hit's Id is the file row, and its Parent is the record
            // with its display name.
            Result found = Assert.Single(Search(file.Key));
            Assert.Equal(file.Value, found.Id);
            Assert.Equal(_recordId, found.Parent.Value);
            Assert.Equal("Contract 7", found.Parent.DisplayValue);
        }
        Assert.Empty(Search("pineapples"));

        // The unfiltered result goes to the converter, so total and group count match every hit,
        // not only this section's.
        SearchResult result = new BpmFullTextSearchEngine(_uc).Search("cherries", _section, 100);
        JObject json = JObject.FromObject(GlobalSearchResultConverter.Convert(result));
        Assert.True((bool)json["success"]);
        Assert.Equal(result.Results.Count, (int)json["total"]);
        // In columnValues, lookups are objects with value and displayValue, and the parent lookup
        // sits under the section name.
        JToken data = json["data"].Single(d => (Guid)d["id"] == files["cherries"]);
        Assert.Equal(_section + "File", (string)data["entityName"]);
        Assert.Equal("scan.pdf", (string)data["columnValues"]["Name"]);
        Assert.Equal(FileTypeId, (string)data["columnValues"]["Type"]["value"]);
        Assert.Equal("Contract 7", (string)data["columnValues"][_section]["displayValue"]);
        JToken group = Assert.Single(JArray.FromObject(GlobalSearchResultConverter.GetGroupedSections(result, _section)));
        Assert.Equal(result.Results.Count, (int)group["count"]);
        Assert.Equal("File", (string)group["typeAlias"]);
    }

    [Fact]
    public void DisabledSettingsRemoveIndexing_AndEnablingAgainRestoresIt()
    {
        AddFile("notes.txt", Encoding.UTF8.GetBytes("gooseberries"));
        SaveSettings(true);
        Assert.Contains("Text", ColumnNames().Split(','));

        SaveSettings(false);
        // Disabling must drop both the Text and the Extention column.
        Assert.Empty(ColumnNames().Split(',').Intersect(new[] { "Text", "Extention" }));
        // The trigger count and the dictionary count are added together, so 0L means both are
        // gone.
        Assert.Equal(0L, Scalar("SELECT (SELECT count(*) FROM pg_trigger WHERE tgname = $1) + (SELECT count(*) FROM pg_ts_dict WHERE dictname = $2)",
            "AddSearchIndex" + _section + "File", _section + "FileFTDictionary"));
        Assert.Empty(Search("gooseberries"));

        // Re-enabling must index again the row that was already there.
        SaveSettings(true);
        Assert.Single(Search("gooseberries"));
    }

    /// <summary>
    /// In the second case the searched word differs in form from the word in the text, so the match
    /// depends on the section language's dictionary.
    /// </summary>
    [Theory]
    [InlineData("1033", "Deliver the plums on Monday", "plums")]
    [InlineData("1049", "Поставка договоров", "договор")]
    public void SearchCountBoundsHitsNotFilesRead_AndWordsMatchInSectionLanguage(string languageCode, string text, string word)
    {
        // a.txt and b.txt are inserted before the matching file. With a limit of 1 the search must
        // still return c.txt, so the limit caps hits rather than rows read.
        AddFile("a.txt", Encoding.UTF8.GetBytes("apples only"));
        AddFile("b.txt", Encoding.UTF8.GetBytes("pears only"));
        Guid id = AddFile("c.txt", Encoding.UTF8.GetBytes(text));
        SaveSettings(true, languageCode);

        Assert.Equal(id, Assert.Single(Search(word, 1)).Id);
    }

    [Fact]
    public void LanguageWithoutRowLeavesFilesUnindexed()
    {
        AddFile("notes.txt", Encoding.UTF8.GetBytes("gooseberries"));
        // With a language code that has no row, enabling adds no Text column and the search finds
        // nothing.
        SaveSettings(true, "9999");
        Assert.DoesNotContain("Text", ColumnNames().Split(','));
        Assert.Empty(Search("gooseberries"));
    }
}
