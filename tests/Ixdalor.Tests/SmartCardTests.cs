/*
 * Exercises the smart-card paths of the controller and SCardWrapper against card readers listed in
 * a temporary file. Each test first calls Readers to write its reader lines and point
 * IXDALOR_CARD_READERS at that file. xUnit builds a new instance for every test and disposes it
 * afterwards, so Dispose clears the variable and deletes the file each time. Reader lines here
 * take the form name|state|kind|subjects, with several subjects separated by semicolons.
 */
using Ixdalor.Signature.Forms.Api;
using Ixdalor.Signature.Forms.Api.Exceptions;
using Ixdalor.Signature.Forms.Wrappers;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Ixdalor.Tests
{
    /// <summary>
    /// The card readers come from the file that IXDALOR_CARD_READERS names (stubs/WindScardWrapper).
    /// </summary>
    [Collection("CardReaders")]
    public class SmartCardTests : IDisposable
    {
        /// <summary>
        /// A present signing card that holds only user one's CN, so SubjectOne is on a card and
        /// SubjectTwo is not.
        /// </summary>
        private const string CardWithSubjectOne = "Lector 1|present|sign|CN=PRUEBA UNO USUARIO";
        private readonly SignatureController controller = new SignatureController();
        private readonly string readersFile = Path.GetTempFileName();

        private void Readers(params string[] lines)
        {
            File.WriteAllLines(readersFile, lines);
            // Passing no lines leaves the variable unset instead of pointing it at an empty file;
            // this is how the tests model having no readers at all.
            Environment.SetEnvironmentVariable("IXDALOR_CARD_READERS", lines.Length == 0 ? null : readersFile);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IXDALOR_CARD_READERS", null);
            File.Delete(readersFile);
        }

        private SignRequestDto SignRequest(string subject)
        {
            // Base64 of three fixed bytes, so SignRequest(null).Data later supplies the same
            // original data to VerifyCadesBes.
            return new SignRequestDto { SignOperation = SignOperation.Sign, Subject = subject, Data = Convert.ToBase64String(new byte[] { 1, 2, 3 }) };
        }

        [Fact]
        public void SignCadesBesOvSmCrdSignsWithTheCardsCertificate()
        {
            Readers(CardWithSubjectOne);
            var signature = controller.SignCadesBesOvSmCrd(SignRequest(SignatureControllerTests.SubjectOne));
            Assert.True(controller.VerifyCadesBes(new SignRequestDto { SignOperation = SignOperation.Verify, Data = signature, OriginalData = SignRequest(null).Data }));
        }

        [Fact]
        public void SignCadesBesOvSmCrdRefusesACertificateNotOnACard()
        {
            Readers();
            // With no readers, the refusal carries this exact message. A present card that holds
            // another CN is refused with the same exception type.
            var error = Assert.Throws<CertificateNotFoundException>(() => controller.SignCadesBesOvSmCrd(SignRequest(SignatureControllerTests.SubjectOne)));
            Assert.Equal("El certificado no se encunetra en el tarjetero.", error.Message);
            Readers(CardWithSubjectOne);
            Assert.Throws<CertificateNotFoundException>(() => controller.SignCadesBesOvSmCrd(SignRequest(SignatureControllerTests.SubjectTwo)));
        }

        [Fact]
        public void ComprobarCertificadoUsuarioNeedsAKnownSerialAndACard()
        {
            Readers(CardWithSubjectOne);
            var known = new SignRequestDtoFromLegacyTdcyPde { CertSerialNumber = "1A2B3C4D02" };
            // Serial 1A2B3C4D02 belongs to SubjectTwo, not to the card's CN, yet codigo is 0. The
            // check needs a known serial and a present card, not a match between the two.
            var result = controller.comprobarCertificadoUsuario(known);
            Assert.Equal(0, result.codigo);
            Assert.Equal("OK", result.mensaje);
            // An unknown serial answers codigo 5 with the exception text, and an empty reader
            // answers codigo 1. Failures come back as codes, not as exceptions.
            result = controller.comprobarCertificadoUsuario(new SignRequestDtoFromLegacyTdcyPde { CertSerialNumber = "FFFF0000" });
            Assert.Equal(5, result.codigo);
            Assert.StartsWith("Se produjo una excepción:", result.mensaje);
            Readers("Lector 1|empty||");
            result = controller.comprobarCertificadoUsuario(known);
            Assert.Equal(1, result.codigo);
            Assert.Equal("No se encuentra ningun lector de tarjetas conectado", result.mensaje);
        }

        [Fact]
        public void TwoPhasesWithComprobarCertificadoUsuario()
        {
            Readers(CardWithSubjectOne);
            var ticket = Guid.NewGuid().ToString();
            controller.doWorkOnTowPhasesOne(new SignRequestDtoFromLegacyTdcyPdeOnTowPhases { Ticket = ticket, Operation = "comprobarCertificadoUsuario", CertSerialNumber = "1A2B3C4D01" });
            var result = controller.doWorkOnTowPhasesTow(ticket);
            Assert.Equal(0, result.codigo);
            Assert.Equal("OK", result.mensaje);
        }

        [Fact]
        public void ObtainCertsOnSmartCardsReportsEachReaderState()
        {
            Readers();
            Assert.Equal("0x00100. No se ha encontrado ningun certificado en soporte físico.", SCardWrapper.obtainCertsOnSmartCards().message);
            // Trace per reader: unchanged, empty and inuse give the messages 0x00101, 0x00104 and
            // 0x00103, and unknown gives 0x00102 with a state number. E's two subjects are split
            // on the semicolon. F's other kind yields no certificates object. G's ciphersign card
            // with no subjects yields a certificates object that holds only a message.
            Readers("A|unchanged|sign|CN=X", "B|empty||", "C|inuse||", "D|unknown||", "E|present|sign|CN=X;CN=Y", "F|present|other|CN=X", "G|present|ciphersign|");
            var readers = SCardWrapper.obtainCertsOnSmartCards().cardreaders;
            Assert.Equal(new[] { "A", "B", "C", "D", "E", "F", "G" }, readers.Select(r => r.name).ToArray());
            Assert.StartsWith("0x00101.", readers[0].message);
            Assert.StartsWith("0x00104.", readers[1].message);
            Assert.StartsWith("0x00103.", readers[2].message);
            Assert.Equal("0x00102.Estado desconocido:2", readers[3].message);
            Assert.Equal(new[] { "CN=X", "CN=Y" }, readers[4].certificates.certifies);
            Assert.Null(readers[5].certificates);
            Assert.Equal("En esta tarjeta no se han podido leer los certificados. ", readers[6].certificates.message);
        }
    }
}
