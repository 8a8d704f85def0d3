using System;
using System.Collections.Generic;
using BPMSoft.Core;
using BPMSoft.Core.DB;
using Talneren.Recognizer.Bpm;
using Talneren.Recognizer.Core;
using Xunit;

/// <summary>
/// Recognizing an uploaded document on the platform (part 003 with 002): the facts are matched
/// against the Account and DocumentType rows of the PostgreSQL named by TALNEREN_DB.
/// </summary>
[Collection("db")]
public class RecognizerBpmTests
{
    private readonly UserConnection _uc = new UserConnection(Environment.GetEnvironmentVariable("TALNEREN_DB"));

    private Guid Row(string table, string name)
    {
        Guid id = Guid.NewGuid();
        new Insert(_uc).Into(table).Set("Id", Column.Parameter(id)).Set("Name", Column.Parameter(name)).Execute();
        return id;
    }

    [Fact]
    public void DocxNamingKnownCompanyAndTypeGivesBothFacts()
    {
        // Names starting with a fresh tag, so other rows' names match neither.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        Guid account = Row("Account", "ООО " + tag + "-Трейд");
        Guid type = Row("DocumentType", tag + "-Соглашение");
        IDictionary<string, object> facts = new FileInfoExtractor(_uc).GetInfo("scan.docx",
            RecognizerTests.Docx(tag + "-соглашение о поставке", "между ООО " + tag + "-Трейд и покупателем"));
        Assert.Equal(account, ((LookupValue)facts["Account"]).Id);
        Assert.Equal(type, ((LookupValue)facts["Type"]).Id);
    }

    [Fact]
    public void UnknownExtensionGivesNoFacts()
    {
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        Row("Account", "ООО Ромашка-" + tag);
        Assert.Empty(new FileInfoExtractor(_uc).GetInfo("scan.odt", RecognizerTests.Docx("Договор с ООО Ромашка-" + tag)));
    }
}
