using Ixdalor.Signature.Forms.Api;
using Ixdalor.Signature.Forms.Wrappers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Ixdalor.Tests
{
    /// <summary>
    /// The PAdES jobs of SignatureController and the first-page extraction of uploadfile, on the stand-in of
    /// stubs/iTextSharp and the test certificates of stubs/certificates.sh, checked with poppler's pdfsig and pdfinfo.
    /// </summary>
    public class PadesTests
    {
        private const string Serial = "1A2B3C4D01";
        private static readonly byte[] TwoPages = Pdf(2);

        [Fact]
        public void SignPadesAddsAValidCadesSignatureToThePdf()
        {
            string subject = new CertificateStoreWrapper().GetFnmtCertificates().First(c => c.SerialNumber.Contains(Serial)).Subject;
            var request = new SignRequestDto { SignOperation = SignOperation.Sign, Data = Convert.ToBase64String(TwoPages), Subject = subject };
            byte[] signed = Convert.FromBase64String(new SignatureController().SignPades(request));
            Assert.Equal(TwoPages, signed.Take(TwoPages.Length));
            string report = Poppler("pdfsig", signed);
            Assert.Contains("Signature #1:", report);
            Assert.DoesNotContain("Signature #2:", report);
            Assert.Contains("Signature Field Name: signature", report);
            Assert.Contains("Signature Type: ETSI.CAdES.detached", report);
            Assert.Contains("Signing Hash Algorithm: SHA-256", report);
            Assert.Contains("Signature Validation: Signature is Valid.", report);
        }

        [Fact]
        public void DamePadesSignsWithTheCertificateOfTheSerialNumber()
        {
            var result = DamePades(Convert.ToBase64String(TwoPages));
            Assert.Equal(0, result.codigo);
            Assert.Contains("Signer full Distinguished Name: CN=PRUEBA UNO USUARIO", Poppler("pdfsig", Convert.FromBase64String(result.mensaje)));
        }

        [Fact]
        public void DamePadesAnswersCodigo1ForDataThatIsNotAPdf()
        {
            var result = DamePades(Convert.ToBase64String(Encoding.UTF8.GetBytes("no es un PDF")));
            Assert.Equal(1, result.codigo);
            Assert.Contains("PDF header", result.mensaje);
        }

        [Fact]
        public void ExtractFirstPageGivesAPdfOfPageOneAlone()
        {
            byte[] first = PdfTreatmentServiceWrapper.ExtractFirstPage(TwoPages);
            Assert.Contains("Pages:           1\n", Poppler("pdfinfo", first));
        }

        private static ReturnValueFromLegacyTdcyPde DamePades(string data)
        {
            var request = new SignRequestDtoFromLegacyTdcyPde { SignOperation = SignOperation.Sign, CertSerialNumber = Serial, Data = data };
            return new SignatureController().dame_PADES_B64cadena_con_NSCert(request);
        }

        private static string Poppler(string tool, byte[] pdf)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, pdf);
            var start = new ProcessStartInfo(tool, "\"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.Delete(path);
                return output;
            }
        }

        // A PDF of blank pages, written by hand.
        private static byte[] Pdf(int pages)
        {
            string kids = string.Join(" ", Enumerable.Range(3, pages).Select(n => n + " 0 R"));
            var objects = new[] { "/Type /Catalog /Pages 2 0 R", "/Type /Pages /Count " + pages + " /Kids [" + kids + "]" }
                .Concat(Enumerable.Repeat("/Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]", pages)).ToArray();
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n<< " + objects[i] + " >>\nendobj\n");
            }
            string trailer = "trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + pdf.Length + "\n%%EOF\n";
            return Encoding.ASCII.GetBytes(pdf.ToString() + xref + trailer);
        }
    }
}
