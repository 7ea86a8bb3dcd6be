/*
 * Tests enveloping XML DSig with XmlEnvelopingDsig. Forged builds a signed document whose
 * certificate was issued by its own key, and both these tests and SignatureControllerTests must
 * see it refused. Forged makes a fresh RSA key, a self-signed certificate for user one's name, and
 * a SignedXml signature over the given XML in either layout.
 */
using IXDALOR.SOLBENOR.SignatureAuth;
using Ixdalor.Signature.Forms.Wrappers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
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
            // The signed document is reparsed from unformatted text, so no whitespace is added
            // outside what the digest covered. Changing uno to dos must then fail.
            Assert.True(XmlEnvelopingDsig.VerifySignature(XDocument.Parse(signed.ToString(SaveOptions.DisableFormatting))));
            Assert.False(XmlEnvelopingDsig.VerifySignature(XDocument.Parse(signed.ToString(SaveOptions.DisableFormatting).Replace(">uno<", ">dos<"))));

            var forged = Forged("<pedido id=\"7\"><linea>dos</linea></pedido>", true);
            Assert.False(XmlEnvelopingDsig.VerifySignature(forged));
            // The forged signature is refused both as the XmlDocument itself and when reparsed as
            // an XDocument.
            Assert.False(XmlEnvelopingDsig.VerifySignature(XDocument.Parse(forged.OuterXml)));
        }

        /// <summary>
        /// The document signed as the library signs it (enveloping or enveloped), but with a certificate of
        /// user one's subject that its own key made: no trusted root issued it.
        /// </summary>
        internal static XmlDocument Forged(string xml, bool enveloping)
        {
            var rsa = new RSACryptoServiceProvider(2048);
            var keys = DotNetUtilities.GetRsaKeyPair(rsa);
            var generator = new X509V3CertificateGenerator();
            var name = new X509Name("C=ES,SERIALNUMBER=1A2B3C4D01,CN=PRUEBA UNO USUARIO");
            // Issuer and subject share the same name, and the certificate is signed with its own
            // private key. It is valid from one day before now to one day after.
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(keys.Public);
            var certificate = new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private)).GetEncoded());

            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            // PreserveWhitespace keeps the loaded text as it is, so the digest matches what a
            // verifier later parses.
            var signed = new SignedXml(document) { SigningKey = rsa, KeyInfo = new KeyInfo() };
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            // Enveloping: the reference points at the DataObject with id message, which wraps the
            // root element. Enveloped: an empty URI covers the whole document, and the transform
            // leaves the Signature element out of the digest.
            var reference = new Reference(enveloping ? "#message" : "");
            if (enveloping)
                signed.AddObject(new DataObject("message", "", "", document.DocumentElement));
            else
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            if (enveloping)
                document.LoadXml(signed.GetXml().OuterXml);
            else
                document.DocumentElement.AppendChild(document.ImportNode(signed.GetXml(), true));
            return document;
        }
    }
}
