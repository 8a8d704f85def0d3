// Stand-in for OpenXmlPowerTools (not served by any registry): only the members parts 001 and 007
// call, doing the work on DocumentFormat.OpenXml and System.Xml.Linq.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    /// <summary>A .docx held in memory.</summary>
    public class WmlDocument
    {
        /// <summary>
        /// This stub ignores fileName, unlike OpenXmlPowerTools, whose WmlDocument keeps the name
        /// as its FileName.
        /// </summary>
        public WmlDocument(string fileName, byte[] byteArray)
        {
            DocumentByteArray = byteArray;
        }

        internal byte[] DocumentByteArray { get; }
    }

    /// <summary>One document to take into a built document.</summary>
    public class Source
    {
        public Source(WmlDocument wmlDocument, bool keepSections)
        {
            WmlDocument = wmlDocument;
            KeepSections = keepSections;
        }

        internal WmlDocument WmlDocument { get; }

        internal bool KeepSections { get; }
    }

    /// <summary>Builds one .docx from the bodies of several.</summary>
    public static class DocumentBuilder
    {
        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// Writes to fileName one document holding the body of each source in order. The first
        /// source gives the document its settings and styles; styles of later sources that it lacks
        /// are added. A source that keeps its sections ends with its own section properties, so
        /// its headers and footers stay with it; one that does not joins the section before it.
        /// Parts the taken content refers to (headers, footers, images, links, notes) are copied along.
        /// </summary>
        public static void BuildDocument(List<Source> sources, string fileName)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] first = sources[0].WmlDocument.DocumentByteArray;
                stream.Write(first, 0, first.Length);
                using (WordprocessingDocument target = WordprocessingDocument.Open(stream, true))
                {
                    MainDocumentPart targetMain = target.MainDocumentPart;
                    Body body = targetMain.Document.Body;
                    foreach (Source source in sources.Skip(1))
                    {
                        using (MemoryStream sourceStream = new MemoryStream(source.WmlDocument.DocumentByteArray))
                        using (WordprocessingDocument sourceDocument = WordprocessingDocument.Open(sourceStream, false))
                        {
                            MainDocumentPart sourceMain = sourceDocument.MainDocumentPart;
                            Dictionary<string, string> ids = new Dictionary<string, string>();
                            List<OpenXmlElement> elements = sourceMain.Document.Body.ChildElements
                                .Select(x => CarryNotes(CarryRelationships(x.CloneNode(true), sourceMain, targetMain, ids), sourceMain, targetMain)).ToList();
                            SectionProperties section = body.Elements<SectionProperties>().LastOrDefault();
                            if (source.KeepSections && elements.OfType<SectionProperties>().Any())
                            {
                                // The section so far closes in a paragraph of its own; the source's
                                // section properties end the body.
                                if (section != null)
                                {
                                    section.Remove();
                                    body.Append(new Paragraph(new ParagraphProperties(section)));
                                }
                                body.Append(elements);
                            }
                            else
                            {
                                foreach (OpenXmlElement element in elements.Where(x => !(x is SectionProperties)))
                                {
                                    if (section != null)
                                    {
                                        section.InsertBeforeSelf(element);
                                    }
                                    else
                                    {
                                        body.Append(element);
                                    }
                                }
                            }
                            // Only styles are merged here. OpenXmlPowerTools also copies the
                            // numbering definitions of each source. In this stub, list numbering
                            // ids in the taken paragraphs keep pointing at whatever numbering the
                            // first document defines.
                            CarryStyles(sourceMain, targetMain);
                        }
                    }
                }
                File.WriteAllBytes(fileName, stream.ToArray());
            }
        }

        private static OpenXmlElement CarryRelationships(OpenXmlElement element, MainDocumentPart sourceMain, MainDocumentPart targetMain, Dictionary<string, string> ids)
        {
            foreach (OpenXmlElement x in new[] { element }.Concat(element.Descendants()))
            {
                foreach (OpenXmlAttribute attribute in x.GetAttributes().Where(a => a.NamespaceUri == RelationshipsNamespace))
                {
                    if (!ids.TryGetValue(attribute.Value, out string id))
                    {
                        id = CarryRelationship(attribute.Value, sourceMain, targetMain);
                        ids[attribute.Value] = id;
                    }
                    x.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, id));
                }
            }
            return element;
        }

        private static string CarryRelationship(string id, MainDocumentPart sourceMain, MainDocumentPart targetMain)
        {
            OpenXmlPart part = sourceMain.Parts.Where(x => x.RelationshipId == id).Select(x => x.OpenXmlPart).FirstOrDefault();
            if (part != null)
            {
                // A part of another package is copied together with the parts it refers to.
                return targetMain.GetIdOfPart(targetMain.AddPart(part));
            }
            HyperlinkRelationship link = sourceMain.HyperlinkRelationships.FirstOrDefault(x => x.Id == id);
            if (link != null)
            {
                return targetMain.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
            }
            ExternalRelationship external = sourceMain.ExternalRelationships.FirstOrDefault(x => x.Id == id);
            if (external != null)
            {
                return targetMain.AddExternalRelationship(external.RelationshipType, external.Uri).Id;
            }
            return id;
        }

        private static OpenXmlElement CarryNotes(OpenXmlElement element, MainDocumentPart sourceMain, MainDocumentPart targetMain)
        {
            // Footnotes and endnotes the content refers to are copied under new ids.
            foreach (FootnoteEndnoteReferenceType reference in element.Descendants<FootnoteEndnoteReferenceType>())
            {
                OpenXmlCompositeElement sourceNotes = reference is FootnoteReference
                    ? sourceMain.FootnotesPart?.Footnotes : sourceMain.EndnotesPart?.Endnotes;
                FootnoteEndnoteType note = sourceNotes?.Elements<FootnoteEndnoteType>().FirstOrDefault(x => x.Id?.Value == reference.Id?.Value);
                if (note == null)
                {
                    continue;
                }
                OpenXmlCompositeElement targetNotes;
                if (reference is FootnoteReference)
                {
                    FootnotesPart part = targetMain.FootnotesPart ?? targetMain.AddNewPart<FootnotesPart>();
                    targetNotes = part.Footnotes ?? (part.Footnotes = new Footnotes());
                }
                else
                {
                    EndnotesPart part = targetMain.EndnotesPart ?? targetMain.AddNewPart<EndnotesPart>();
                    targetNotes = part.Endnotes ?? (part.Endnotes = new Endnotes());
                }
                FootnoteEndnoteType copy = (FootnoteEndnoteType)note.CloneNode(true);
                copy.Id = targetNotes.Elements<FootnoteEndnoteType>().Select(x => x.Id?.Value ?? 0).DefaultIfEmpty(0).Max() + 1;
                targetNotes.Append(copy);
                reference.Id = copy.Id.Value;
            }
            return element;
        }

        private static void CarryStyles(MainDocumentPart sourceMain, MainDocumentPart targetMain)
        {
            if (sourceMain.StyleDefinitionsPart?.Styles == null)
            {
                return;
            }
            StyleDefinitionsPart targetStyles = targetMain.StyleDefinitionsPart ?? targetMain.AddNewPart<StyleDefinitionsPart>();
            Styles styles = targetStyles.Styles ?? (targetStyles.Styles = new Styles());
            HashSet<string> known = new HashSet<string>(styles.Elements<Style>().Select(x => x.StyleId?.Value));
            foreach (Style style in sourceMain.StyleDefinitionsPart.Styles.Elements<Style>().Where(x => !known.Contains(x.StyleId?.Value)))
            {
                styles.Append(style.CloneNode(true));
            }
        }
    }
}
