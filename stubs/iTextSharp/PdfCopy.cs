// Stand-in for iTextSharp 5's iTextSharp.text.pdf.PdfCopy; hands on to iTextSharp.LGPLv2.Core's PdfCopy.
extern alias itext;

using System.IO;

namespace iTextSharp.text.pdf
{
    public class PdfCopy
    {
        private readonly itext::iTextSharp.text.pdf.PdfCopy copy;

        public PdfCopy(Document document, Stream os)
        {
            copy = new itext::iTextSharp.text.pdf.PdfCopy(document.Inner, os);
        }

        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber)
        {
            return new PdfImportedPage(copy.GetImportedPage(reader.Inner, pageNumber));
        }

        public void AddPage(PdfImportedPage iPage)
        {
            copy.AddPage(iPage.Inner);
        }
    }
}
