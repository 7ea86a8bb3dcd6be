// Stand-in for iTextSharp 5's iTextSharp.text.Rectangle; hands on to iTextSharp.LGPLv2.Core's Rectangle.
extern alias itext;

namespace iTextSharp.text
{
    public class Rectangle
    {
        public Rectangle(float llx, float lly, float urx, float ury)
        {
            Inner = new itext::iTextSharp.text.Rectangle(llx, lly, urx, ury);
        }

        internal itext::iTextSharp.text.Rectangle Inner { get; }
    }
}
