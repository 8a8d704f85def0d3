// Stand-in for iTextSharp (not the real library): only the members the search engine calls,
// taking the page text from PdfPig.
using iTextSharp.text.pdf;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace iTextSharp.text.pdf.parser
{
    /// <summary>
    /// Turns a page's content into text.
    /// </summary>
    public interface ITextExtractionStrategy
    {
        string GetResultantText(Page page);
    }

    /// <summary>
    /// The page's text in the order the content draws it, with spaces between words and line
    /// breaks between lines.
    /// </summary>
    public class SimpleTextExtractionStrategy : ITextExtractionStrategy
    {
        public string GetResultantText(Page page) => ContentOrderTextExtractor.GetText(page);
    }

    public static class PdfTextExtractor
    {
        public static string GetTextFromPage(PdfReader reader, int pageNumber, ITextExtractionStrategy strategy)
        {
            return strategy.GetResultantText(reader.GetPage(pageNumber));
        }
    }
}
