/*
 * Each test creates a uniquely named table, saves numbering settings for it as JSON, inserts
 * records through the inserting handler and reads back the stored Number. Settings, counters and
 * linked Account or DocumentType rows all go through the shared connection, and tables made in a
 * test are dropped in Dispose. xUnit builds a new instance for each test, so the connection and
 * the table list belong to one test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using Newtonsoft.Json;
using Talneren.Numerator.BpmOnline;
using Talneren.Numerator.BpmOnline.Incrementer;
using Talneren.Numerator.Core.Settings;
using Xunit;

/// <summary>
/// Numbering a record on insert (parts 004 + 014) on the PostgreSQL named by TALNEREN_DB. Each
/// test makes its own table, so its settings and counters are its own.
/// </summary>
[Collection("db")]
public class NumeratorTests : IDisposable
{
    private readonly UserConnection _uc = new UserConnection(Environment.GetEnvironmentVariable("TALNEREN_DB"));
    private readonly List<string> _tables = new List<string>();

    public void Dispose()
    {
        foreach (string table in _tables)
        {
            // The name is quoted so the mixed-case name made by NewSchema is found; PostgreSQL
            // folds unquoted names to lower case.
            Sql("DROP TABLE \"" + table + "\"");
        }
    }

    private void Sql(string text)
    {
        new CustomQuery(_uc, text).Execute();
    }

    private string NewSchema()
    {
        // The N format has no hyphens, so the name is a plain identifier such as
        // NumTest3f2a9c1b7d4e.
        string name = "NumTest" + Guid.NewGuid().ToString("N").Substring(0, 12);
        // AccountId and TypeId reference existing rows, so tests that fill them first create those
        // rows with NewRow.
        Sql("CREATE TABLE \"" + name + "\" (\"Id\" uuid PRIMARY KEY, \"Name\" text, \"Number\" text, " +
            "\"AccountId\" uuid REFERENCES \"Account\"(\"Id\"), \"TypeId\" uuid REFERENCES \"DocumentType\"(\"Id\"))");
        _tables.Add(name);
        return name;
    }

    private Guid NewRow(string table, string name)
    {
        Guid id = Guid.NewGuid();
        new Insert(_uc).Into(table).Set("Id", Column.Parameter(id)).Set("Name", Column.Parameter(name)).Execute();
        return id;
    }

    private static NumeratorBlock Block(NumberPartType type, string text = null, int length = 0, string column = null)
    {
        return new NumeratorBlock { Type = type, Text = text, Length = length, Column = column };
    }

    private static string Settings(string schema, params NumeratorBlock[] blocks)
    {
        // The Default blocks apply when no condition matches, as the condition test shows.
        return JsonConvert.SerializeObject(new NumeratorSetting
        {
            SchemaName = schema, IsEnabled = true, NumberColumn = new Lookup { Value = "Number" }, Default = blocks
        });
    }

    /// <summary>
    /// Inserts a record as the platform does: the handler first, then the insert; returns the
    /// Number stored.
    /// </summary>
    private string InsertRecord(string schema, params (string Column, object Value)[] values)
    {
        var entity = _uc.EntitySchemaManager.GetInstanceByName(schema).CreateEntity(_uc);
        // Values are set before the handler runs, so parts that read a linked column can see them.
        foreach (var v in values)
        {
            entity.SetColumnValue(v.Column, v.Value);
        }
        InsertingEntityNumeratorHandler.Instance.OnInserting(entity, _uc);
        entity.Save();
        // The value is read back from the table, so the check covers what was saved; the last test
        // expects null here when nothing was numbered.
        return new Select(_uc).Column("Number").From(schema)
            .Where("Id").IsEqual(Column.Parameter(entity.PrimaryColumnValue)).ExecuteScalar<string>();
    }

    [Fact]
    public void TextAndDateParts_SavedSettingsReplaced()
    {
        string schema = NewSchema();
        // Settings are saved twice under one schema: only the second may take effect, so OLD must
        // not appear.
        NumeratorSettingStorage.SaveSettings(schema, Settings(schema, Block(NumberPartType.Text, "OLD")), _uc);
        NumeratorSettingStorage.SaveSettings(schema, Settings(schema, Block(NumberPartType.Text, "INV-"),
            Block(NumberPartType.Year4), Block(NumberPartType.Text, "/"), Block(NumberPartType.Year2),
            Block(NumberPartType.Month2), Block(NumberPartType.DayOfMonth2)), _uc);

        DateTime now = DateTime.Now;
        // The format pattern mirrors the block order: Year4, slash, Year2, Month2, DayOfMonth2.
        Assert.Equal("INV-" + now.ToString("yyyy/yyMMdd"), InsertRecord(schema));
    }

    [Fact]
    public void YearlySequence_CountsAndResetsWhenLastChangedInEarlierYear()
    {
        string schema = NewSchema();
        // Length 3 pads the counter to three digits, so 1 becomes 001.
        NumeratorSettingStorage.SaveSettings(schema, Settings(schema, Block(NumberPartType.SequenceNumber, length: 3)), _uc);

        Assert.Equal("001", InsertRecord(schema));
        Assert.Equal("002", InsertRecord(schema));
        // Backdating the counter row by a year makes its last change fall in an earlier year, so
        // the next number restarts at 001.
        new Update(_uc, "SmrNumberStorage").Set("ModifiedOn", Column.Parameter(DateTime.UtcNow.AddYears(-1)))
            .Where("Name").IsEqual(Column.Parameter(schema)).Execute();
        Assert.Equal("001", InsertRecord(schema));
    }

    [Fact]
    public void NewCounterStartsAtOne_ParallelIncrementsGetDistinctNumbers()
    {
        // A fresh counter name, so the first increment returns 1.
        var storage = new NumberStorage("NumTest" + Guid.NewGuid().ToString("N"), _uc, new SimpleIncrementer());
        Assert.Equal(1, storage.IncrementNumber());

        int[] numbers = new int[40];
        Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
        {
            // Thread t fills slots t, t+8, t+16 and so on; with 40 slots each thread writes five
            // and no slot is shared.
            for (int i = t; i < numbers.Length; i += 8)
            {
                numbers[i] = storage.IncrementNumber();
            }
        })).ToArray();
        Array.ForEach(threads, t => t.Start());
        Array.ForEach(threads, t => t.Join());

        // After the first 1, the 40 parallel calls must give 2 through 41 once each; a duplicate
        // or a gap breaks the sorted comparison.
        Assert.Equal(Enumerable.Range(2, numbers.Length), numbers.OrderBy(n => n));
    }

    [Fact]
    public void SequencePerLinkedRecord()
    {
        string schema = NewSchema();
        Guid a = NewRow("Account", "A"), b = NewRow("Account", "B");
        NumeratorSettingStorage.SaveSettings(schema, Settings(schema,
            Block(NumberPartType.SequenceNumberByColumn, column: "Account")), _uc);

        Assert.Equal("1", InsertRecord(schema, ("Account", a)));
        Assert.Equal("2", InsertRecord(schema, ("Account", a)));
        // Account b gets its own counter, so it starts at 1 while a's counter stands at 2.
        Assert.Equal("1", InsertRecord(schema, ("Account", b)));
    }

    [Fact]
    public void LookupDisplayText_LiterReplacementWins_EmptyLookupGivesEmptyText()
    {
        string schema = NewSchema();
        Guid plain = NewRow("Account", "Acme"), replaced = NewRow("Account", "Globex Corporation");
        // This row maps the replaced account's Id to GLX, which is used in place of its name.
        new Insert(_uc).Into("SmrNumeratorLiter").Set("Value", Column.Parameter(replaced))
            .Set("ReplaceValue", Column.Parameter("GLX")).Execute();
        NumeratorSettingStorage.SaveSettings(schema, Settings(schema, Block(NumberPartType.Text, "N-"),
            Block(NumberPartType.ColumnValue, column: "Account")), _uc);

        Assert.Equal("N-Acme", InsertRecord(schema, ("Account", plain)));
        Assert.Equal("N-GLX", InsertRecord(schema, ("Account", replaced)));
        // No Account is set, so the column part adds nothing and only the text prefix remains.
        Assert.Equal("N-", InsertRecord(schema));
    }

    [Fact]
    public void ConditionSettings_PickMatchingConditionElseDefault()
    {
        string schema = NewSchema();
        Guid contract = NewRow("DocumentType", "Contract"), letter = NewRow("DocumentType", "Letter");
        // The condition holds the DocumentType Id as text; letter has no condition, so its record
        // falls back to Default.
        var setting = new NumeratorSetting
        {
            SchemaName = schema, IsEnabled = true, NumberColumn = new Lookup { Value = "Number" },
            Default = new[] { Block(NumberPartType.Text, "D") },
            ConditionLookupColumn = new Lookup { Value = "Type" },
            Conditions = new[]
            {
                new Condition { Value = new Lookup { Value = contract.ToString() }, Blocks = new[] { Block(NumberPartType.Text, "C") } }
            }
        };
        NumeratorSettingStorage.SaveSettings(schema, JsonConvert.SerializeObject(setting), _uc);

        Assert.Equal("C", InsertRecord(schema, ("Type", contract)));
        Assert.Equal("D", InsertRecord(schema, ("Type", letter)));
    }

    [Fact]
    public void DocumentRecord_NumberedFromBaseSettingsRow()
    {
        Guid baseId = Guid.Parse("9109bd11-67b7-4d6c-b05a-a62cc81b5143");
        string data = Settings("DocumentBase" + Guid.NewGuid().ToString("N"),
            Block(NumberPartType.Text, "DOC-"), Block(NumberPartType.SequenceNumber));
        // Updates the fixed settings row and inserts it only when no row was changed, so reruns
        // reuse it.
        if (new Update(_uc, "SmrNumeratorSettings").Set("Data", Column.Parameter(data))
            .Where("Id").IsEqual(Column.Parameter(baseId)).Execute() == 0)
        {
            new Insert(_uc).Into("SmrNumeratorSettings").Set("Id", Column.Parameter(baseId))
                .Set("Data", Column.Parameter(data)).Execute();
        }

        Assert.Equal("DOC-1", InsertRecord("Document", ("Name", "contract")));
    }

    [Fact]
    public void SchemaWithoutSettings_NoNumberAndInsertGoesOn()
    {
        string schema = NewSchema();

        // No settings are saved, so Number stays null and the insert still completes.
        Assert.Null(InsertRecord(schema, ("Name", "plain")));
    }
}
