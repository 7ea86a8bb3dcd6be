/*
 * Signs a PDF with a visible PAdES signature on its first page, using a certificate chosen by
 * subject. The PDF is re-written through a signature stamper. The stamper gets an image-and-text
 * appearance, an external SHA-256 signer backed by the certificate's private key, and the
 * certificate chain built by Windows. The signed bytes are collected in memory and returned.
 */
using Ixdalor.Signature.Forms.Api.Exceptions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class PadesServiceWrapper
    {
        public static byte[] SignWithPades(string  subject, byte[] message)
        {
            var storeWrapper = new CertificateStoreWrapper();
            // The lookup throws if the subject is empty or if no certificate matches it exactly.
            X509Certificate2 certificate= storeWrapper.GetCertificateBySubject(subject);
            using (PdfReader reader = new PdfReader(message))
            {
                using (MemoryStream streamOut = new MemoryStream())
                {
                    using (PdfStamper stamper = PdfStamper.CreateSignature(reader, streamOut, '6'))
                    {
                        PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                        appearance.Reason = "Firma Pades IXDALOR";
                        // The rectangle runs from (36,748) to (144,780) in PDF points, a box 108
                        // wide and 32 high, on page 1 in a field named "signature".
                        appearance.SetVisibleSignature(
                           new Rectangle(
                               36, 748,  //coordenadas de la firma.
                               144,  780
                           ),
                           1, "signature"
                        );
                        appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION;
                        appearance.SignatureGraphic = GetImage();
                        // X509Certificate2Signature signs with the certificate's private key, so
                        // that key must be available from the Windows certificate.
                        IExternalSignature signature = new X509Certificate2Signature(certificate, "SHA-256");
                        ICollection<Org.BouncyCastle.X509.X509Certificate> chain = new List<Org.BouncyCastle.X509.X509Certificate>();
                        X509Chain ch = new X509Chain();
                        // The chain is taken from whatever ChainElements X509Chain produces. The
                        // return value of Build is not checked.
                        ch.Build(certificate);
                        foreach (X509ChainElement chE in ch.ChainElements)
                            chain.Add(DotNetUtilities.FromX509Certificate(chE.Certificate));

                        //aqui se produce la firma.
                        MakeSignature.SignDetached(appearance, signature, chain, null, null, null, 0, CryptoStandard.CADES);
                    }
                    // The stream is read only after the stamper's using block has ended, once the
                    // signed output has been fully written.
                    return streamOut.ToArray();
                }
            }
        }

        private static Image GetImage() {
            System.IO.Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                "Ixdalor.Signature.Forms.Signed.png");
            // Disposing the BinaryReader also closes the resource stream.
            using (BinaryReader br = new BinaryReader(st))
                return Image.GetInstance(br.ReadBytes((int)st.Length));
        }
    }
}
