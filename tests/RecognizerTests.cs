/*
 * Checks the account and document type rules on fixed lookup values, and supplies the Docx builder
 * that the platform recognizer tests also use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Talneren.Recognizer.Core;
using Talneren.Recognizer.Core.Rules;
using Xunit;

public class RecognizerTests
{
    /// <summary>
    /// Ids are fresh on each run; the checks compare ids only.
    /// </summary>
    static readonly LookupValue Romashka = new LookupValue { Id = Guid.NewGuid(), Name = "ООО Ромашка" };
    static readonly LookupValue Vasilek = new LookupValue { Id = Guid.NewGuid(), Name = "Василек, ЗАО" };
    static readonly LookupValue Contract = new LookupValue { Id = Guid.NewGuid(), Name = "Договор" };
    static readonly LookupValue Act = new LookupValue { Id = Guid.NewGuid(), Name = "Акт" };

    /// <summary>
    /// Builds a document with one paragraph per string; disposing the package writes it into the
    /// stream, and Position is reset so a reader starts at the beginning.
    /// </summary>
    internal static MemoryStream Docx(params string[] paragraphs)
    {
        var ms = new MemoryStream();
        using (var doc = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
        {
            var body = new Body();
            foreach (var p in paragraphs)
                body.Append(new Paragraph(new Run(new Text(p) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
            doc.AddMainDocumentPart().Document = new Document(body);
        }
        ms.Position = 0;
        return ms;
    }

    [Fact]
    public void AccountRuleMatchesCleanedNameCaseSensitivelyInListOrder()
    {
        var rule = new AccountRule(new List<LookupValue> { Romashka, Vasilek });
        // "Василек, ЗАО" is cleaned to "Василек"; both occur, the first in the list wins.
        Assert.Equal(Romashka.Id, ((LookupValue)Assert.Single(rule.Apply("Василек и ООО Ромашка")).Value).Id);
        Assert.Equal(Vasilek.Id, ((LookupValue)Assert.Single(rule.Apply("компания Василек")).Value).Id);
        // Lower case does not match, because the account rule is case sensitive.
        Assert.Empty(rule.Apply("ооо ромашка"));
        // The legal-form prefix leaves no space behind, so a name at line start or after a quote matches.
        Assert.Equal(Romashka.Id, ((LookupValue)Assert.Single(rule.Apply("«Ромашка» поставляет")).Value).Id);
    }

    [Fact]
    public void DocumentTypeRulePicksEarliestNameIgnoringCase()
    {
        var rule = new DocumentTypeRule(new List<LookupValue> { Act, Contract });
        // Act is listed first, but договор comes earlier in the text and matches despite case, so
        // Contract wins.
        Assert.Equal(Contract.Id, ((LookupValue)Assert.Single(rule.Apply("договор и акт")).Value).Id);
        Assert.Empty(rule.Apply("счет"));
    }
}
