// Stand-in for iTextSharp 5's iTextSharp.text.Image; hands on to iTextSharp.LGPLv2.Core's Image.
extern alias itext;

namespace iTextSharp.text
{
    public class Image
    {
        private Image(itext::iTextSharp.text.Image inner)
        {
            Inner = inner;
        }

        internal itext::iTextSharp.text.Image Inner { get; }

        public static Image GetInstance(byte[] imgb)
        {
            return new Image(itext::iTextSharp.text.Image.GetInstance(imgb));
        }
    }
}
