// Stand-in for iTextSharp 5's iTextSharp.text.pdf.PdfStamper, for signing only; hands on to
// iTextSharp.LGPLv2.Core's PdfStamper.CreateSignature in append mode (an incremental update).
extern alias itext;

using System;
using System.IO;

namespace iTextSharp.text.pdf
{
    public class PdfStamper : IDisposable
    {
        private PdfStamper(itext::iTextSharp.text.pdf.PdfStamper stamper)
        {
            SignatureAppearance = new PdfSignatureAppearance(stamper.SignatureAppearance);
        }

        public PdfSignatureAppearance SignatureAppearance { get; }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion)
        {
            return new PdfStamper(itext::iTextSharp.text.pdf.PdfStamper.CreateSignature(reader.Inner, os, pdfVersion, null, true));
        }

        // Nothing is left to write: MakeSignature.SignDetached finishes the signed PDF and closes it. A stamper
        // left unsigned by an error cannot be closed by the package without a signature, and trying would hide
        // that error, so it writes nothing.
        public void Dispose()
        {
        }
    }
}
