/*
 * Converts a Word document's body to plain text by copying the file stream into memory, opening it
 * read-only with the Open XML SDK and walking the element tree recursively. Text elements add
 * their inner text, breaks add a newline, tabs add a tab character and each paragraph ends with a
 * blank line. Other elements are descended into, and a document with no body gives an empty
 * string.
 */
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Talneren.Recognizer.Core.Extractors
{
    public class WordExtractor : ITextExtractor
    {
        public string GetText(IFile file)
        {
            using (var ms = new MemoryStream())
            {
                file.Stream.CopyTo(ms);
                // The copy leaves the position at the end, so the stream is rewound before the
                // package is opened.
                ms.Seek(0, SeekOrigin.Begin);
                using (var wdDoc = WordprocessingDocument.Open(ms, false))
                {
                    var body = wdDoc.MainDocumentPart.Document.Body;
                    if (body != null)
                    {
                        return GetPlainText(body);
                    }
                }
            }

            return "";
        }

        string GetPlainText(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            var strBody = new StringBuilder();
            foreach (var section in element.Elements())
            {
                switch (section.LocalName)
                {
                    // Text
                    case "t":
                        strBody.Append(section.InnerText);
                        break;
                    // Carriage return
                    case "cr":
                    case "br":
                        strBody.Append(System.Environment.NewLine);
                        break;
                    // Tab
                    case "tab":
                        strBody.Append("\t");
                        break;
                    // Paragraph
                    case "p":
                        strBody.Append(GetPlainText(section));
                        // A newline followed by AppendLine gives two line breaks, so paragraphs
                        // come out separated by a blank line.
                        strBody.AppendLine(System.Environment.NewLine);
                        break;
                    default:
                        strBody.Append(GetPlainText(section));
                        break;
                }
            }

            return strBody.ToString();
        }
    }
}
