// Stand-in for iTextSharp 5's iTextSharp.text.pdf.PdfSignatureAppearance; hands on to
// iTextSharp.LGPLv2.Core's PdfSignatureAppearance, which draws the field and writes the PDF around /Contents.
extern alias itext;

namespace iTextSharp.text.pdf
{
    public class PdfSignatureAppearance
    {
        private Image signatureGraphic;

        // Acrobat 6 layers: the field shows the graphic and the description alone, without the
        // older "Signature Not Verified" text and question mark.
        internal PdfSignatureAppearance(itext::iTextSharp.text.pdf.PdfSignatureAppearance inner)
        {
            Inner = inner;
            Inner.Acro6Layers = true;
        }

        public enum RenderingMode
        {
            GRAPHIC_AND_DESCRIPTION = (int)itext::iTextSharp.text.pdf.PdfSignatureAppearance.SignatureRender.GraphicAndDescription
        }

        internal itext::iTextSharp.text.pdf.PdfSignatureAppearance Inner { get; }

        public string Reason
        {
            get { return Inner.Reason; }
            set { Inner.Reason = value; }
        }

        public RenderingMode SignatureRenderingMode
        {
            get { return (RenderingMode)Inner.Render; }
            set { Inner.Render = (itext::iTextSharp.text.pdf.PdfSignatureAppearance.SignatureRender)value; }
        }

        public Image SignatureGraphic
        {
            get { return signatureGraphic; }
            set
            {
                signatureGraphic = value;
                Inner.SignatureGraphic = value.Inner;
            }
        }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            Inner.SetVisibleSignature(pageRect.Inner, page, fieldName);
        }
    }
}
