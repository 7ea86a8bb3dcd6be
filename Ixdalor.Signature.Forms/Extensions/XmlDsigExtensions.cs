/*
 * Signs an XML document with an enveloped XML-DSig signature and checks it. Signing hashes the
 * whole document, then appends the resulting Signature element to the root element. Verification
 * finds that single element and checks it against the certificate's public key.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Ixdalor.Signature.Forms.Extensions
{
    public static class XmlDsigExtensions
    {
        public static void SignXmlDsig(this XmlDocument document, X509Certificate2 certificate)
        {
            var signatureSignedXml = GetSignature(document, certificate);

            // The Signature element is added only after ComputeSignature has run. The enveloped
            // transform leaves this element out of the digest, so adding it does not change the
            // digest.
            GetSignedDocument(document, signatureSignedXml);
        }

        public static bool VerifyXmlDsig(this XmlDocument document, X509Certificate2 certificate)
        {
            if (document.DocumentElement == null)
            {
                throw new System.InvalidOperationException("Invalid Signed XML document");
            }

            var signed = new SignedXml(document.DocumentElement);
            // The match is on the element's qualified name, so a Signature element anywhere in the
            // document counts.
            XmlNodeList nodes = document.GetElementsByTagName("Signature");

            // Zero matches or several matches are both rejected, because it would not be clear
            // which signature to load.
            if (nodes.Count != 1)
            {
                throw new System.InvalidOperationException("Invalid Signed XML document");
            }

            signed.LoadXml((XmlElement)nodes[0]);

            // With verifySignatureOnly set to true, only the signature value is checked against
            // the certificate's key. The certificate's chain and validity period are not examined.
            return signed.CheckSignature(certificate, true);
        }

        #region Private Helpers

        static SignedXml GetSignature(XmlDocument document, X509Certificate2 certificate)
        {
            var signedXml = new SignedXml(document)
            {
                SigningKey = certificate.PrivateKey
            };

            signedXml.AddReference(GetSignatureReference());
            signedXml.ComputeSignature();

            return signedXml;
        }

        static Reference GetSignatureReference()
        {
            // An empty URI makes the reference cover the whole document.
            var reference = new Reference(string.Empty);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            return reference;
        }

        static void GetSignedDocument(XmlDocument document, SignedXml signedXml)
        {
            XmlElement signature = signedXml.GetXml();
            // ImportNode makes a copy owned by this document, which AppendChild requires.
            document.DocumentElement.AppendChild(document.ImportNode(signature, true));
        }

        #endregion
    }
}
