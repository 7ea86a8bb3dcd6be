using Ixdalor.Signature.Forms.Api;
using Ixdalor.Signature.Forms.Wrappers;
using Org.BouncyCastle.Cms;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Ixdalor.Tests
{
    /// <summary>
    /// The CAdES-BES jobs of SignatureController, on the test certificates of stubs/certificates.sh.
    /// </summary>
    public class CadesTests
    {
        private static readonly byte[] Data = Encoding.UTF8.GetBytes("Datos de prueba para la firma CAdES-BES");
        private static readonly string DataB64 = Convert.ToBase64String(Data);

        private static string Subject(string serial)
        {
            return new CertificateStoreWrapper().GetFnmtCertificates().First(c => c.SerialNumber.Contains(serial)).Subject;
        }

        private static string SignDetached()
        {
            var request = new SignRequestDto { SignOperation = SignOperation.Sign, Data = DataB64, Subject = Subject("1A2B3C4D01") };
            return new SignatureController().SignCadesBes(request);
        }

        private static byte[] Content(string signatureB64)
        {
            var content = new CmsSignedData(Convert.FromBase64String(signatureB64)).SignedContent;
            if (content == null)
            {
                return null;
            }
            var bytes = new MemoryStream();
            content.Write(bytes);
            return bytes.ToArray();
        }

        [Fact]
        public void SignCadesBes_GivesDetachedSignatureThatOpensslAccepts()
        {
            string signature = Path.GetTempFileName();
            string data = Path.GetTempFileName();
            byte[] signed = Convert.FromBase64String(SignDetached());
            File.WriteAllBytes(signature, signed);
            File.WriteAllBytes(data, Data);
            var arguments = "cms -verify -inform DER -in \"" + signature + "\" -content \"" + data + "\" -noverify -binary -out /dev/null";
            var start = new ProcessStartInfo("openssl", arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var openssl = Process.Start(start))
            {
                string error = openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                Assert.True(openssl.ExitCode == 0, error);
            }
            Assert.Equal("2.16.840.1.101.3.4.2.1", new CmsSignedData(signed).GetSignerInfos().GetSigners().Cast<SignerInformation>().Single().DigestAlgOid); // SHA-256
        }

        [Fact]
        public void VerifyCadesBes_TrueWithOriginalData_FalseWithOtherData()
        {
            var signature = SignDetached();
            var controller = new SignatureController();
            var request = new SignRequestDto { SignOperation = SignOperation.Verify, Data = signature, OriginalData = DataB64 };
            Assert.True(controller.VerifyCadesBes(request));
            request.OriginalData = Convert.ToBase64String(Encoding.UTF8.GetBytes("Otros datos"));
            Assert.False(controller.VerifyCadesBes(request));
        }

        [Fact]
        public void DameCades_AttachedHoldsData_DetachedNot_UnknownSerialGivesCodigo1()
        {
            var controller = new SignatureController();
            var request = new SignRequestDtoFromLegacyTdcyPde { SignOperation = SignOperation.Sign, CertSerialNumber = "1A2B3C4D01", Data = DataB64, Attached = true };
            var attached = controller.dame_CADES_B64cadena_con_NSCert(request);
            Assert.Equal(0, attached.codigo);
            Assert.Equal(Data, Content(attached.mensaje));

            request.Attached = false;
            var detached = controller.dame_CADES_B64cadena_con_NSCert(request);
            Assert.Equal(0, detached.codigo);
            Assert.Null(Content(detached.mensaje));

            request.CertSerialNumber = "99AA99AA99";
            var unknown = controller.dame_CADES_B64cadena_con_NSCert(request);
            Assert.Equal(1, unknown.codigo);
            Assert.False(string.IsNullOrEmpty(unknown.mensaje));
        }

        [Fact]
        public void DoWorkOnTowPhases_ReturnsDameCadesResultByTicket()
        {
            var controller = new SignatureController();
            var ticket = Guid.NewGuid().ToString();
            controller.doWorkOnTowPhasesOne(new SignRequestDtoFromLegacyTdcyPdeOnTowPhases
            {
                SignOperation = SignOperation.Sign,
                CertSerialNumber = "1A2B3C4D02",
                Data = DataB64,
                Attached = true,
                Ticket = ticket,
                Operation = "dame_cades_b64cadena_con_nscert"
            });
            var result = controller.doWorkOnTowPhasesTow(ticket);
            Assert.Equal(0, result.codigo);
            Assert.Equal(Data, Content(result.mensaje));
        }
    }
}
