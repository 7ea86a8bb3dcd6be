using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Linq;
using iTextSharp.text.pdf.security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class PdfTreatmentServiceWrapper
    {
        public static byte[] ExtractFirstPage(byte[] message)
        {
            using (PdfReader reader = new PdfReader(message))
            {
                using (MemoryStream streamOut = new MemoryStream()) {

                    using (Document doc = new Document())
                    {
                        PdfCopy pdfWriter = new PdfCopy(doc, streamOut);
                        doc.Open();

                        //la lectura de las páginas se realiza diferente , ya que la primera página
                        // es la 1 y no la 0 , como en las listas habituales
                        if (reader.NumberOfPages > 0)
                        {
                            pdfWriter.AddPage(pdfWriter.GetImportedPage(reader, 1));
                        }   
                    }
                    return streamOut.ToArray();
                }
            }
        }
    }
}
