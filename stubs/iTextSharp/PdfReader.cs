// Stand-in for iTextSharp (not the real library): only the members the search engine calls,
// reading the PDF through PdfPig.
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// A PDF read from its bytes; pages are numbered from 1 to NumberOfPages.
    /// </summary>
    public class PdfReader
    {
        private readonly PdfDocument document;

        public PdfReader(byte[] pdfIn)
        {
            document = PdfDocument.Open(pdfIn);
        }

        public int NumberOfPages => document.NumberOfPages;

        internal Page GetPage(int pageNumber) => document.GetPage(pageNumber);

        public void Close()
        {
            document.Dispose();
        }
    }
}
