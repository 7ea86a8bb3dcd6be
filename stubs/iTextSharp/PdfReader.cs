// Stand-in for iTextSharp 5's iTextSharp.text.pdf.PdfReader; hands on to iTextSharp.LGPLv2.Core's PdfReader.
extern alias itext;

using System;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        public PdfReader(byte[] pdfIn)
        {
            Inner = new itext::iTextSharp.text.pdf.PdfReader(pdfIn);
        }

        internal itext::iTextSharp.text.pdf.PdfReader Inner { get; }

        public int NumberOfPages => Inner.NumberOfPages;

        public void Dispose()
        {
            Inner.Close();
        }
    }
}
