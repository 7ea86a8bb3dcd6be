using IXDALOR.SOLBENOR.SignatureAuth;
using Ixdalor.Signature.Forms.Wrappers;
using System.Xml.Linq;
using Xunit;

namespace Ixdalor.Tests
{
    public class XmlDsigTests
    {
        [Fact]
        public void XmlEnvelopingDsigSignsAndVerifies()
        {
            var certificate = new CertificateStoreWrapper().GetCertificateBySubject(SignatureControllerTests.SubjectOne);
            var signed = XmlEnvelopingDsig.SignDocument(XDocument.Parse("<pedido id=\"7\"><linea>uno</linea></pedido>"), certificate);
            Assert.Equal("Signature", signed.Root.Name.LocalName);
            Assert.True(XmlEnvelopingDsig.VerifySignature(XDocument.Parse(signed.ToString(SaveOptions.DisableFormatting))));
            Assert.False(XmlEnvelopingDsig.VerifySignature(XDocument.Parse(signed.ToString(SaveOptions.DisableFormatting).Replace(">uno<", ">dos<"))));
        }
    }
}
