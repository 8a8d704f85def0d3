namespace Quatemex.OpenXml
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;

    using OpenXmlPowerTools;

    /// <summary>
    /// Excel extensions.
    /// </summary>
    public static class ExcelExtensions
    {
        /// <summary>
        /// Looks a sheet up by its display name in the workbook's sheet list; returns null when no
        /// sheet has that name. A null WorkbookPart, or a workbook without a Sheets element, throws
        /// instead of returning null.
        /// </summary>
        public static Worksheet GetWorksheet(this SpreadsheetDocument document, string name)
        {
            var sheet = document.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().FirstOrDefault(x => x.Name == name);
            if (sheet == null)
            {
                return null;
            }
            
            var relationshipId = sheet.Id.Value;
            // The sheet element only holds a relationship id, so the worksheet part is resolved
            // through the workbook part's relationships.
            return ((WorksheetPart)document.WorkbookPart.GetPartById(relationshipId)).Worksheet;
        }

        /// <summary>
        /// Returns the first SheetData of the worksheet, creating and appending one when none
        /// exists, so callers can always add rows.
        /// </summary>
        public static SheetData GetSheetData(this Worksheet worksheet)
        {
            var sheetData = worksheet.Elements<SheetData>().FirstOrDefault();
            if (sheetData == null)
            {
                sheetData = new SheetData();
                worksheet.Append(sheetData);
            }

            return sheetData;
        }

        /// <summary>
        /// Retrieve a row. Create a new row if the requested one does not exists.
        /// </summary>
        /// <param name="sheetData">
        /// The sheet data.
        /// </param>
        /// <param name="rowIndex">
        /// The row Index.
        /// </param>
        /// <returns>
        /// The row or a newly created one.
        /// </returns>
        public static Row GetRow(this SheetData sheetData, uint rowIndex)
        {
            // Matching is by RowIndex only; a row without a RowIndex never matches, so a second
            // row with the same index can be appended.
            var row = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex?.Value == rowIndex);
            if (row != null)
            {
                return row;
            }

            row = new Row
                {
                    RowIndex = rowIndex
                };
            // New rows go at the end without sorting, so requesting row 5 after row 10 leaves rows
            // out of ascending order.
            sheetData.Append(row);
            return row;
        }

        /// <summary>
        /// Retrieve a cell. Create a new cell if the requested one does not exists.
        /// </summary>
        /// <param name="row">
        /// The row.
        /// </param>
        /// <param name="column">
        /// The column.
        /// </param>
        /// <returns>
        /// The cell or a newly created one.
        /// </returns>
        public static Cell GetCell(this Row row, string column)
        {
            // The reference is the column letters followed by the row number, e.g. "B" and row 3
            // give "B3"; a row without a RowIndex yields just the letters.
            var cellReference = column + row.RowIndex;

            // Any existing cell without a CellReference makes this lookup throw.
            var cell = row.Elements<Cell>().FirstOrDefault(x => x.CellReference.Value == cellReference);
            if (cell != null)
            {
                return cell;
            }

            cell = new Cell
                {
                    CellReference = cellReference
                };

            // New cells are also appended unsorted, so asking for "A" after "C" places A3 after
            // C3.
            row.Append(cell);
            return cell;
        }

        /// <summary>
        /// Sets the cell value in a worksheet document
        /// </summary>
        /// <param name="worksheetDocument">The XDocument of a worksheet part</param>
        /// <param name="row">Excel Row Index - starts at 1</param>
        /// <param name="column">Excel Column Index - starts at 1</param>
        /// <param name="value">The object to set - must be either an int, string, double, boolean, or decimal</param>
        /// <remarks>https://stackoverflow.com/a/40148176</remarks>
        public static void SetCell(this XDocument worksheetDocument, int row, int column, object value)
        {
            // Column 1 maps to "A", so row 2, column 3 gives "C2".
            var cellReference = WorksheetAccessor.GetColumnId(column) + row;
            var rowElement =
                worksheetDocument
                .Root?.Element(S.sheetData)?.Elements(S.row)
                .FirstOrDefault(r => r.Attribute(NoNamespace.r).Value.Equals(row.ToString()));
            // A missing row or sheetData is ignored silently, while a missing cell in an existing
            // row throws.
            if (rowElement == null)
            {
                return;
            }

            var cellElement = rowElement.Elements(S.c)
                .FirstOrDefault(c => c.Attribute(NoNamespace.r).Value.Equals(cellReference));
            if (cellElement == null)
            {
                throw new ArgumentException("Cell not found.");
            }

            // Values of other types are ignored. Numbers and booleans are written only when the
            // cell already has a v element; strings only when it has an inline is element.
            switch (value)
            {
                case int i:
                    cellElement.Element(S.v).SetElement(i.ToString());
                    break;
                case double d:
                    // Doubles and decimals are rounded to two decimals with invariant culture,
                    // e.g. 3.14159 becomes "3.14" regardless of machine locale.
                    cellElement.Element(S.v).SetElement(d.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                case decimal de:
                    cellElement.Element(S.v).SetElement(de.ToString("0.00", CultureInfo.InvariantCulture));
                    break;
                case bool b:
                    cellElement.Element(S.v).SetElement(b ? "1" : "0");
                    break;
                case string _:
                    SetElementValue(cellElement.Element(S._is), S.t, value.ToString());
                    break;
            }
        }

        private static void SetElement(this XElement element, string value)
        {
            if (element == null)
            {
                return;
            }

            element.Value = value;
        }

        public static void SetElementValue(this XElement element, XName xName, string value)
        {
            element?.SetElementValue(xName, value);
        }
    }
}
