// Stand-in for OpenXmlPowerTools (not served by any registry): only the members parts 001 and 007
// call, doing the work on DocumentFormat.OpenXml and System.Xml.Linq.
using System.IO;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace OpenXmlPowerTools
{
    /// <summary>SpreadsheetML names.</summary>
    public static class S
    {
        private static readonly XNamespace s = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        public static readonly XName sheetData = s + "sheetData";
        public static readonly XName row = s + "row";
        public static readonly XName c = s + "c";
        public static readonly XName v = s + "v";
        public static readonly XName _is = s + "is";
        public static readonly XName t = s + "t";
    }

    /// <summary>WordprocessingML names.</summary>
    public static class W
    {
        internal static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        public static readonly XName p = w + "p";
    }

    /// <summary>Attribute names without a namespace.</summary>
    public static class NoNamespace
    {
        public static readonly XName r = "r";
    }

    /// <summary>A part's XML as an XDocument, kept on the part until it is written back.</summary>
    public static class PtOpenXmlExtensions
    {
        public static XDocument GetXDocument(this OpenXmlPart part)
        {
            XDocument xDocument = part.Annotation<XDocument>();
            if (xDocument != null)
            {
                return xDocument;
            }
            using (Stream stream = part.GetStream())
            {
                xDocument = stream.Length == 0 ? new XDocument() : XDocument.Load(stream);
            }
            part.AddAnnotation(xDocument);
            return xDocument;
        }

        public static void PutXDocument(this OpenXmlPart part)
        {
            XDocument xDocument = part.Annotation<XDocument>();
            if (xDocument == null)
            {
                return;
            }
            using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
            {
                xDocument.Save(stream, SaveOptions.DisableFormatting);
            }
        }
    }

    /// <summary>Worksheet helpers.</summary>
    public static class WorksheetAccessor
    {
        /// <summary>Column letters of a 1-based column number: 1 is "A", 27 is "AA".</summary>
        public static string GetColumnId(int columnNumber)
        {
            string columnId = "";
            while (columnNumber > 0)
            {
                int remainder = (columnNumber - 1) % 26;
                columnId = (char)('A' + remainder) + columnId;
                columnNumber = (columnNumber - 1) / 26;
            }
            return columnId;
        }
    }
}
