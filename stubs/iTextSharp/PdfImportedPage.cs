// Stand-in for iTextSharp 5's iTextSharp.text.pdf.PdfImportedPage, a page that PdfCopy took from a reader;
// hands on to iTextSharp.LGPLv2.Core's PdfImportedPage.
extern alias itext;

namespace iTextSharp.text.pdf
{
    public class PdfImportedPage
    {
        internal PdfImportedPage(itext::iTextSharp.text.pdf.PdfImportedPage inner)
        {
            Inner = inner;
        }

        internal itext::iTextSharp.text.pdf.PdfImportedPage Inner { get; }
    }
}
