/*
 * Three console commands open an Office package with the Open XML SDK and then either write one
 * worksheet cell or show slides. Cell and SetCell both find the sheet by name and return 1 when it
 * is absent. Cell edits the typed SDK objects, while SetCell edits the worksheet part's XDocument
 * and writes it back with PutXDocument. Usage errors and failed lookups return 1, but parse errors
 * are not caught.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlPowerTools;
using Quatemex.OpenXml;

/// <summary>Part 001: cells of a workbook and slides of a presentation.</summary>
static class OpenXmlExample
{
    /// <summary>xlsx-cell book.xlsx sheet row column-letters value: gets or creates the cell and writes the value.</summary>
    public static int Cell(string[] args)
    {
        if (args.Length != 5)
        {
            Console.Error.WriteLine("usage: xlsx-cell <book.xlsx> <sheet> <row> <column letters> <value>");
            return 1;
        }
        // The package is opened for editing, and disposing it at the end of the using block saves
        // the change.
        using (SpreadsheetDocument document = SpreadsheetDocument.Open(args[0], true))
        {
            Worksheet worksheet = document.GetWorksheet(args[1]);
            if (worksheet == null)
            {
                Console.Error.WriteLine("no sheet named " + args[1]);
                return 1;
            }
            // The row is parsed as an unsigned number, so a negative or non-numeric row throws
            // before any cell is touched.
            Cell cell = worksheet.GetSheetData().GetRow(uint.Parse(args[2])).GetCell(args[3]);
            cell.CellValue = new CellValue(args[4]);
            // Typing the cell as a string keeps a value such as 42 from being read as a number.
            cell.DataType = CellValues.String;
            Console.WriteLine(args[1] + "!" + cell.CellReference + " = " + cell.CellValue.Text);
        }
        return 0;
    }

    /// <summary>xlsx-setcell book.xlsx sheet row column-number type value: SetCell on the sheet's XML.</summary>
    public static int SetCell(string[] args)
    {
        if (args.Length != 6)
        {
            Console.Error.WriteLine("usage: xlsx-setcell <book.xlsx> <sheet> <row> <column number> <int|double|decimal|bool|string> <value>");
            return 1;
        }
        object value;
        // Parsing uses the invariant culture, so "1.5" is read the same on any locale; any other
        // type word, including a misspelled one, falls to the default and stores the raw text.
        switch (args[4])
        {
            case "int": value = int.Parse(args[5], CultureInfo.InvariantCulture); break;
            case "double": value = double.Parse(args[5], CultureInfo.InvariantCulture); break;
            case "decimal": value = decimal.Parse(args[5], CultureInfo.InvariantCulture); break;
            case "bool": value = bool.Parse(args[5]); break;
            default: value = args[5]; break;
        }
        using (SpreadsheetDocument document = SpreadsheetDocument.Open(args[0], true))
        {
            Worksheet worksheet = document.GetWorksheet(args[1]);
            if (worksheet == null)
            {
                Console.Error.WriteLine("no sheet named " + args[1]);
                return 1;
            }
            WorksheetPart part = worksheet.WorksheetPart;
            // Edits made to this XDocument stay out of the part until PutXDocument runs below.
            XDocument xml = part.GetXDocument();
            try
            {
                // An ArgumentException from SetCell returns before PutXDocument, so the part keeps
                // its old XML; a non-numeric row or column throws FormatException, which is not
                // caught here.
                xml.SetCell(int.Parse(args[2]), int.Parse(args[3]), value);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            part.PutXDocument();
            // The reference is rebuilt from the column number and the row so that the written cell
            // can be found by its r attribute.
            string reference = WorksheetAccessor.GetColumnId(int.Parse(args[3])) + args[2];
            XElement cell = xml.Descendants(S.c).FirstOrDefault(c => (string)c.Attribute(NoNamespace.r) == reference);
            // FirstOrDefault gives null when no cell matches, and the null-conditional call then
            // prints nothing after the colon.
            Console.WriteLine(args[1] + "!" + reference + ": " + cell?.ToString(SaveOptions.DisableFormatting));
        }
        return 0;
    }

    /// <summary>pptx-slides deck.pptx [number]: lists the slides in presentation order, or shows the one picked.</summary>
    public static int Slides(string[] args)
    {
        if (args.Length < 1 || args.Length > 2)
        {
            Console.Error.WriteLine("usage: pptx-slides <deck.pptx> [slide number]");
            return 1;
        }
        // Opened read-only, since slides are only read.
        using (PresentationDocument presentation = PresentationDocument.Open(args[0], false))
        {
            if (args.Length == 2)
            {
                try
                {
                    // A number outside the deck throws ArgumentOutOfRangeException, which reports
                    // the slide count instead.
                    SlidePart slide = presentation.GetSlide(int.Parse(args[1]));
                    Console.WriteLine(args[1] + ": " + slide.Uri + " " + slide.Slide.InnerText);
                    return 0;
                }
                catch (ArgumentOutOfRangeException)
                {
                    Console.Error.WriteLine("no slide " + args[1] + "; the presentation has " + presentation.GetSlides().Count);
                    return 1;
                }
            }
            int number = 0;
            foreach (SlidePart slide in presentation.GetSlides())
            {
                // Prefix increment numbers the listed slides from 1 in the order GetSlides returns
                // them.
                Console.WriteLine(++number + ": " + slide.Uri + " " + slide.Slide.InnerText);
            }
        }
        return 0;
    }
}
