/*
 * Tests the spreadsheet, presentation and XDocument helpers of Quatemex.OpenXml on documents built
 * in memory. It also runs the LanviRix merge program by reflection on templates and data files
 * written to a temp directory. The merge test checks field filling, paragraph order, headers and
 * footers taken from a reference document, and that the templates stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Quatemex.OpenXml;
using Xunit;
using P = DocumentFormat.OpenXml.Presentation;
using X = DocumentFormat.OpenXml.Spreadsheet;

public class OpenXmlTests
{
    /// <summary>
    /// SpreadsheetML namespace: Sheet builds its XML in it, and the cell check strips it from
    /// serialized elements.
    /// </summary>
    private static readonly XNamespace s = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

    [Fact]
    public void FindsSheetByNameAndGetsOrCreatesRowsAndCells()
    {
        using (MemoryStream stream = new MemoryStream())
        using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            WorkbookPart workbook = document.AddWorkbookPart();
            workbook.Workbook = new X.Workbook(new X.Sheets());
            foreach (string name in new[] { "First", "Data" })
            {
                WorksheetPart part = workbook.AddNewPart<WorksheetPart>();
                part.Worksheet = new X.Worksheet();
                // Each sheet gets SheetId as count plus one, here 1 and 2, and the relationship id
                // of its own part.
                workbook.Workbook.Sheets.Append(new X.Sheet { Name = name, SheetId = (uint)workbook.Workbook.Sheets.Count() + 1, Id = workbook.GetIdOfPart(part) });
            }

            X.Worksheet worksheet = document.GetWorksheet("Data");
            // The result must be the very Worksheet object of the last sheet's part, not just an
            // equal one.
            Assert.Same(((WorksheetPart)workbook.GetPartById(workbook.Workbook.Sheets.Elements<X.Sheet>().Last().Id)).Worksheet, worksheet);
            Assert.Null(document.GetWorksheet("Missing"));

            X.SheetData sheetData = worksheet.GetSheetData();
            // The worksheet started empty, so the first call adds SheetData and the second must
            // return that same element.
            Assert.Same(sheetData, worksheet.GetSheetData());
            // A row with no RowIndex comes first; GetRow must pass over it, and it stays first in
            // the list below.
            sheetData.Append(new X.Row());
            X.Row row = sheetData.GetRow(3);
            X.Cell cell = row.GetCell("B");
            Assert.Equal("B3", cell.CellReference.Value);
            Assert.Same(row, sheetData.GetRow(3));
            Assert.Same(cell, row.GetCell("B"));
            // A is asked for after B, and row 1 after row 3, so the checks below see creation
            // order.
            row.GetCell("A");
            sheetData.GetRow(1);
            // Appended unsorted, as the comments say.
            Assert.Equal(new[] { "B3", "A3" }, row.Elements<X.Cell>().Select(x => x.CellReference.Value));
            Assert.Equal(new uint?[] { null, 3, 1 }, sheetData.Elements<X.Row>().Select(x => x.RowIndex?.Value));
        }
    }

    // Column 3 (C2) holds a v element, column 4 (D2) an inline string; a long is no handled type.
    public static IEnumerable<object[]> CellValues => new[]
    {
        new object[] { 7, 3, "<v>7</v>" },
        new object[] { 3.14159, 3, "<v>3.14</v>" },
        new object[] { 2.5m, 3, "<v>2.50</v>" },
        new object[] { true, 3, "<v>1</v>" },
        new object[] { "text", 4, "<is><t>text</t></is>" },
        new object[] { 1L, 3, "<v>0</v>" },
    };

    [Theory]
    [MemberData(nameof(CellValues))]
    public void SetCellWritesEachTypeIntoTheCellAtRowAndColumn(object value, int column, string expected)
    {
        XDocument sheet = Sheet();
        sheet.SetCell(2, column, value);
        // Column 3 maps to the first c element, C2, and column 4 to the second, D2. In the data,
        // 3.14159 is written as 3.14, 2.5m as 2.50 and true as 1, while the long leaves the 0 in
        // place.
        XElement cell = sheet.Descendants(s + "c").ElementAt(column - 3);
        // Children are serialized unformatted and the default namespace attribute is removed, so
        // the expected strings stay short.
        Assert.Equal(expected, string.Concat(cell.Elements().Select(x => x.ToString(SaveOptions.DisableFormatting).Replace(" xmlns=\"" + s + "\"", ""))));
    }

    [Fact]
    public void SetCellIgnoresMissingRowAndThrowsOnMissingCell()
    {
        XDocument sheet = Sheet();
        string before = sheet.ToString();
        // Row 9 does not exist, so the call returns and the document text is unchanged.
        sheet.SetCell(9, 3, 5);
        Assert.Equal(before, sheet.ToString());
        // Row 2 exists but has no cell in column 1, and that throws.
        Assert.Throws<ArgumentException>(() => sheet.SetCell(2, 1, 5));
    }

    [Fact]
    public void ListsSlidesInPresentationOrderAndPicksOneByNumber()
    {
        using (MemoryStream stream = new MemoryStream())
        using (PresentationDocument presentation = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
        {
            PresentationPart part = presentation.AddPresentationPart();
            part.Presentation = new P.Presentation(new P.SlideIdList());
            List<SlidePart> created = new[] { "Alpha", "Beta", "Gamma" }.Select(text =>
            {
                SlidePart slide = part.AddNewPart<SlidePart>();
                slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(new P.Shape(new P.TextBody(
                    new DocumentFormat.OpenXml.Drawing.Paragraph(new DocumentFormat.OpenXml.Drawing.Run(new DocumentFormat.OpenXml.Drawing.Text(text))))))));
                return slide;
            }).ToList();
            // PresentationML slide ids must be at least 256.
            uint id = 256;
            // The slides are listed in an order unlike their creation order, so GetSlides must
            // follow the SlideIdList.
            foreach (SlidePart slide in new[] { created[2], created[0], created[1] })
            {
                part.Presentation.SlideIdList.Append(new P.SlideId { Id = id++, RelationshipId = part.GetIdOfPart(slide) });
            }

            Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, presentation.GetSlides().Select(x => x.Slide.InnerText));
            // GetSlide counts from 1 in list order: 2 gives Alpha, while 0 and 4 are out of range
            // for three slides.
            Assert.Equal("Alpha", presentation.GetSlide(2).Slide.InnerText);
            Assert.Throws<ArgumentOutOfRangeException>(() => presentation.GetSlide(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => presentation.GetSlide(4));
        }
    }

    [Fact]
    public void MergeFillsTemplatesInOrderAndGivesReferenceHeaderFooterToThoseWithout()
    {
        string dir = Directory.CreateTempSubdirectory("lanvirix").FullName;
        try
        {
            // The first template has two sections and no header or footer; its last paragraph has
            // FIELD0002 split over two runs.
            Docx(dir + "/t1.docx", null, null,
                new Paragraph(new Run(new Text("Hello FIELD0001")), new ParagraphProperties(new SectionProperties(new PageMargin { Header = 720, Footer = 720 }))),
                new Paragraph(new Run(new Text("unmapped [FIELD0009] empty [FIELD0003]"))),
                new Paragraph(new Run(new Text("FIE")), new Run(new RunProperties(new Bold()), new Text("LD0002 split"))));
            // This template has its own header holding a field, which is filled from its data file
            // too.
            Docx(dir + "/t2.docx", "T2 header FIELD0001", "T2 footer", new Paragraph(new Run(new Text("Second FIELD0001"))));
            Docx(dir + "/ref.docx", "REF HEADER", "REF FOOTER", new Paragraph(new Run(new Text("reference"))));
            // FIELD0003 has an empty value and FIELD0009 has none; both bracketed fields come out
            // as [].
            File.WriteAllText(dir + "/d1.xml", "<data><fe><fn>0001</fn><fv>Alice</fv></fe><fe><fn>0002</fn><fv>Bob</fv></fe><fe><fn>0003</fn><fv></fv></fe></data>");
            File.WriteAllText(dir + "/d2.xml", "<data><fe><fn>0001</fn><fv>Carol</fv></fe></data>");
            File.WriteAllText(dir + "/files.xml", $"<files><file><template>{dir}/t1.docx</template><data>{dir}/d1.xml</data></file>"
                + $"<file><template>{dir}/t2.docx</template><data>{dir}/d2.xml</data></file></files>");

            // The arguments are the output file, the file list and the reference document; 0 means
            // success.
            Assert.Equal(0, RunLanviRix(dir + "/merged.docx", dir + "/files.xml", dir + "/ref.docx"));

            using (WordprocessingDocument merged = WordprocessingDocument.Open(dir + "/merged.docx", false))
            {
                MainDocumentPart main = merged.MainDocumentPart;
                // The runs FIE and LD0002 form one field, which is replaced by Bob; an empty
                // paragraph separates the first template from the second.
                Assert.Equal(new[] { "Hello Alice", "unmapped [] empty []", "Bob split", "", "Second Carol" },
                    main.Document.Body.Elements<Paragraph>().Select(x => x.InnerText));
                // Returns the text of a section's first header and first footer, joined by a bar.
                Func<SectionProperties, string> headerFooter = section =>
                    ((HeaderPart)main.GetPartById(section.GetFirstChild<HeaderReference>().Id)).Header.InnerText + "|"
                    + ((FooterPart)main.GetPartById(section.GetFirstChild<FooterReference>().Id)).Footer.InnerText;
                // The first template's two sections had no header or footer and get the reference
                // ones; the second keeps its own, with FIELD0001 filled as Carol.
                Assert.Equal(new[] { "REF HEADER|REF FOOTER", "REF HEADER|REF FOOTER", "T2 header Carol|T2 footer" },
                    main.Document.Body.Descendants<SectionProperties>().Select(headerFooter));
            }
            // The templates themselves stay as they were.
            using (WordprocessingDocument template = WordprocessingDocument.Open(dir + "/t1.docx", false))
            {
                // The field text is still in the template, so the merge left that file unchanged.
                Assert.StartsWith("Hello FIELD0001", template.MainDocumentPart.Document.Body.InnerText);
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void MergeWithWrongArgumentCountExitsOne()
    {
        // Two arguments instead of three give exit code 1.
        Assert.Equal(1, RunLanviRix("merged.docx", "files.xml"));
    }

    private static int RunLanviRix(params string[] args)
    {
        // LanviRix is looked up without a namespace; the args array is wrapped so Invoke passes it
        // as Main's single parameter.
        MethodInfo main = Assembly.Load("LanviRix").GetType("LanviRix").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
        return (int)main.Invoke(null, new object[] { args });
    }

    private static XDocument Sheet()
    {
        // Row 2 holds C2 with a numeric 0 and D2 with the inline string old.
        return XDocument.Parse("<worksheet xmlns=\"" + s + "\"><sheetData><row r=\"2\"><c r=\"C2\"><v>0</v></c>"
            + "<c r=\"D2\" t=\"inlineStr\"><is><t>old</t></is></c></row></sheetData></worksheet>");
    }

    private static void Docx(string path, string header, string footer, params Paragraph[] paragraphs)
    {
        using (WordprocessingDocument document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            MainDocumentPart main = document.AddMainDocumentPart();
            SectionProperties section = new SectionProperties(new PageMargin { Header = 720, Footer = 720 });
            if (footer != null)
            {
                FooterPart part = main.AddNewPart<FooterPart>();
                part.Footer = new Footer(new Paragraph(new Run(new Text(footer))));
                section.PrependChild(new FooterReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
            }
            if (header != null)
            {
                HeaderPart part = main.AddNewPart<HeaderPart>();
                part.Header = new Header(new Paragraph(new Run(new Text(header))));
                // The header reference is prepended after the footer reference, so it ends up
                // first in the section.
                section.PrependChild(new HeaderReference { Type = HeaderFooterValues.Default, Id = main.GetIdOfPart(part) });
            }
            main.Document = new Document(new Body(paragraphs));
            main.Document.Body.Append(section);
        }
    }
}
