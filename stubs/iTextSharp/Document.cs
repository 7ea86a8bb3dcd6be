// Stand-in for iTextSharp 5's iTextSharp.text.Document; hands on to iTextSharp.LGPLv2.Core's Document.
extern alias itext;

using System;

namespace iTextSharp.text
{
    public class Document : IDisposable
    {
        internal itext::iTextSharp.text.Document Inner { get; } = new itext::iTextSharp.text.Document();

        public void Open()
        {
            Inner.Open();
        }

        // Closing the document closes its writer, which writes out the PDF.
        public void Dispose()
        {
            Inner.Close();
        }
    }
}
