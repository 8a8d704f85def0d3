/*
 * Merges Word templates into one document, in the order they appear in an XML file list. For each
 * template, the bytes are loaded into memory and FIELD placeholders are replaced with values from
 * that template's XML data file. This covers the body, headers, footers, endnotes and footnotes.
 * Any leftover four-digit placeholders are then removed. Templates with no header or no footer get
 * one copied from a reference document. DocumentBuilder then concatenates the edited packages into
 * the output path.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlPowerTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.IO;

class LanviRix
{
    static int Main(string[] args)
    {
        // Expects exactly three arguments: the output path, the file list and the reference
        // document. Any other count returns 1 before anything is opened.
        if (args.Length != 3)
        {
            return 1;
        }
        FileInfo mergedFileName = new FileInfo(args[0]);
        FileInfo fileListFileName = new FileInfo(args[1]);

        // The reference is opened read-only and stays open until Main returns, because header and
        // footer parts are streamed from it for each template.
        FileInfo referenceFileName = new FileInfo(args[2]);
        using WordprocessingDocument wdReference = WordprocessingDocument.Open(referenceFileName.FullName, false);

        List<Source> sources = new List<Source>();
        // Every "file" element needs "template" and "data" children. Each "fe" element in the data
        // file needs "fn" and "fv", otherwise Value throws on the null element.
        IEnumerable<XElement> DataSources = XDocument.Load(fileListFileName.FullName).Descendants("file");

        Int32 i = 0;
        foreach (XElement datasource in DataSources)
        {
            i++;
            string templateName = datasource.Element("template").Value;
            IEnumerable<XElement> FldOutputs = XDocument.Load(datasource.Element("data").Value).Descendants("fe");

            byte[] fileContents = File.ReadAllBytes(templateName);

            // The template is edited in an expandable memory stream, so the file on disk is never
            // changed.
            using (MemoryStream memStreamSource = new MemoryStream())
            {
                memStreamSource.Write(fileContents, 0, fileContents.Length);

                // Disposing the document at the end of this block saves its edits into the stream,
                // which is why ToArray runs only after the block.
                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(memStreamSource, true))
                {

                    ReplaceFieldsInPart(myDoc.MainDocumentPart, FldOutputs);
                    foreach (var part in myDoc.MainDocumentPart.HeaderParts)
                    {
                        ReplaceFieldsInPart(part, FldOutputs);
                    }
                    foreach (var part in myDoc.MainDocumentPart.FooterParts)
                    {
                        ReplaceFieldsInPart(part, FldOutputs);
                    }
                    if (myDoc.MainDocumentPart.EndnotesPart != null)
                    {
                        ReplaceFieldsInPart(myDoc.MainDocumentPart.EndnotesPart, FldOutputs);
                    }
                    if (myDoc.MainDocumentPart.FootnotesPart != null)
                    {
                        ReplaceFieldsInPart(myDoc.MainDocumentPart.FootnotesPart, FldOutputs);
                    }
                    // This check runs after replacement, so a header copied from the reference
                    // keeps any placeholders it contains.
                    if (myDoc.MainDocumentPart.HeaderParts.Count() == 0)
                    {
                        AddHeaderFromTo(wdReference, myDoc);
                    }
                    if (myDoc.MainDocumentPart.FooterParts.Count() == 0)
                    {
                        AddFooterFromTo(wdReference, myDoc);
                    }
                }

                WmlDocument wmlSource = new WmlDocument("dummy", memStreamSource.ToArray());
                // Passing true keeps each template's section properties, so its own headers,
                // footers and page setup survive the merge.
                sources.Add(new Source(wmlSource, true));
            }
        }
        DocumentBuilder.BuildDocument(sources, mergedFileName.FullName);

        return 0;
    }

    /// <summary>
    /// Applies each mapping with a non-empty value across paragraphs, matching text split over
    /// runs. For example, fn "0012" with fv "Smith" turns "FIELD0012" into "Smith". The fn is used
    /// as an unescaped regex, so fn "1" would also match the start of "FIELD1234".
    /// </summary>
    public static void ReplaceFieldsInPart(OpenXmlPart myPart, IEnumerable<XElement> myFields)
    {

        XDocument xDocMainDocumentPart = myPart.GetXDocument();
        foreach (XElement thisMappingItem in myFields)
        {
            string fn = thisMappingItem.Element("fn").Value;
            string fv = thisMappingItem.Element("fv").Value;

            string findText = "FIELD" + fn;
            if (fv.Length > 0)
            {
                IEnumerable<XElement> paragraphs = xDocMainDocumentPart.Descendants(W.p);
                Regex rgx = new Regex(findText);
                OpenXmlRegex.Replace(paragraphs, rgx, fv, null);
            }
        }
        // Deletes FIELD followed by four digits wherever it is still present, including
        // placeholders that had a blank value. For example, "FIELD12345" leaves just "5".
        IEnumerable<XElement> paragraphs2 = xDocMainDocumentPart.Descendants(W.p);
        Regex rgx2 = new Regex("FIELD\\d\\d\\d\\d");
        String rplTxt = "";
        OpenXmlRegex.Replace(paragraphs2, rgx2, rplTxt, null);
        // Writes the cached XDocument back to the part; without this the replacements are lost.
        myPart.PutXDocument();
    }

    /// <summary>
    /// Replaces any headers with one new part filled from the reference's first header, which stays
    /// empty if the reference has none. Every section is then pointed at it as the default header.
    /// </summary>
    public static void AddHeaderFromTo(WordprocessingDocument wdDocSource, WordprocessingDocument wdDoc)

    {
        MainDocumentPart mainPart = wdDoc.MainDocumentPart;
        mainPart.DeleteParts<HeaderPart>(mainPart.HeaderParts);
        var newHeaderPart = mainPart.AddNewPart<DocumentFormat.OpenXml.Packaging.HeaderPart>();
        String newHeaderPartId = mainPart.GetIdOfPart(newHeaderPart);
        DocumentFormat.OpenXml.Packaging.HeaderPart firstHeaderPart = wdDocSource.MainDocumentPart.HeaderParts.FirstOrDefault();
        if (firstHeaderPart != null)
        {
            newHeaderPart.FeedData(firstHeaderPart.GetStream());
        }

        IEnumerable<DocumentFormat.OpenXml.Wordprocessing.SectionProperties> sections =
            mainPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>();
        foreach (var section in sections)
        {
            section.RemoveAllChildren<HeaderReference>();
            var headerReference = new HeaderReference()
            {
                Id = newHeaderPartId,
                Type = HeaderFooterValues.Default,
            };
            // Prepended because header and footer references come first in a section's properties.
            section.PrependChild(headerReference);
            PageMargin pageMargin =
                section.Descendants<PageMargin>().FirstOrDefault();
            if (pageMargin != null)
            {
                // Header distance becomes one twentieth of a point, only in sections that have
                // page margins.
                pageMargin.Header = 1U;
            }
        }

    }
    /// <summary>
    /// Works like AddHeaderFromTo, but for footers, using the reference's first footer.
    /// </summary>
    public static void AddFooterFromTo(WordprocessingDocument wdDocSource, WordprocessingDocument wdDoc)

    {
        MainDocumentPart mainPart = wdDoc.MainDocumentPart;
        mainPart.DeleteParts<DocumentFormat.OpenXml.Packaging.FooterPart>(mainPart.FooterParts);
        var newFooterPart = mainPart.AddNewPart<DocumentFormat.OpenXml.Packaging.FooterPart>();
        String newFooterPartId = mainPart.GetIdOfPart(newFooterPart);
        DocumentFormat.OpenXml.Packaging.FooterPart firstFooterPart = wdDocSource.MainDocumentPart.FooterParts.FirstOrDefault();
        if (firstFooterPart != null)
        {
            newFooterPart.FeedData(firstFooterPart.GetStream());
        }

        IEnumerable<DocumentFormat.OpenXml.Wordprocessing.SectionProperties> sections =
            mainPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>();
        foreach (var section in sections)
        {
            section.RemoveAllChildren<FooterReference>();
            var footerReference = new FooterReference()
            {
                Id = newFooterPartId,
                Type = HeaderFooterValues.Default,
            };
            section.PrependChild(footerReference);
            PageMargin pageMargin =
            section.Descendants<PageMargin>().FirstOrDefault();
            if (pageMargin != null)
            {
                // Footer distance becomes one twentieth of a point, only in sections that have
                // page margins.
                pageMargin.Footer = 1U;
            }
        }
    }
}
