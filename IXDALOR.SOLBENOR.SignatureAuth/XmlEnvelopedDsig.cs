using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace IXDALOR.SOLBENOR.SignatureAuth
{
    /// <summary>
    /// Web service Soap message signing mechanism.
    /// </summary>
    public static class XmlEnvelopedDsig
    {
        /// <summary>
        /// Options to use when parsing XML documents.
        /// </summary>
        /// <remarks>
        /// Use this for load operations to avoid a <see cref="XmlException"/> caused by whitespace
        /// not being properly retained when reading from <see cref="XDocument"/>.
        /// </remarks>
        private const LoadOptions SafeLoadOptions = LoadOptions.PreserveWhitespace;

        /// <summary>
        /// Options to use when serializing XML documents.
        /// </summary>
        /// <remarks>
        /// Use this for serialization operations to avoid a <see cref="XmlException"/> caused by
        /// whitespace not being properly retained when reading from <see cref="XDocument"/>.
        /// </remarks>
        private const SaveOptions SafeSaveOptions = SaveOptions.DisableFormatting;

        /// <summary>
        /// Sign a document with XML DSig envelope signature.
        /// </summary>
        /// <param name="originalDocument">Document to sign.</param>
        /// <param name="certificate">Certificate to sign document with.</param>
        /// <returns>Original document with signature appended as a new element.</returns>
        public static XDocument SignDocument(XDocument originalDocument,
            X509Certificate2 certificate)
        {
            if (originalDocument.Root == null)
            {
                throw new ArgumentException("Invalid XML document; no root element found.",
                    nameof(originalDocument));
            }

            var signature = GetSignature(originalDocument, certificate);
            var signedDocument = GetSignedDocument(originalDocument, signature);

            if (VerifySignature(signedDocument))
                return signedDocument;
            else
                throw new InvalidOperationException("Signature is invalid.");
        }

        /// <summary>
        /// Get signature element for the specified document and certificate.
        /// </summary>
        /// <param name="originalDocument">Document to sign.</param>
        /// <param name="certificate">Certificate to sign document with.</param>
        private static SignedXml GetSignature(XNode originalDocument,
            X509Certificate2 certificate)
        {
            var xmlDocument = GetXmlDocument(originalDocument);

            if (xmlDocument.DocumentElement == null)
            {
                throw new InvalidOperationException(
                    "Invalid XML document; no root element found.");
            }

            var signature = new SignedXml(xmlDocument);

            signature.AddReference(GetSignatureReference());
            signature.SigningKey = certificate.PrivateKey;
            signature.KeyInfo = GetCertificateKeyInfo(certificate);

            signature.ComputeSignature();
            return signature;
        }

        /// <summary>
        /// Get XML document from an XDocument purpose built for signing.
        /// </summary>
        /// <param name="originalDocument">Original document to translate.</param>
        private static XmlDocument GetXmlDocument(XNode originalDocument)
        {
            var xmlDocument = new XmlDocument { PreserveWhitespace = true };
            xmlDocument.LoadXml(originalDocument.ToString(SafeSaveOptions));
            return xmlDocument;
        }
        /// <summary>
        /// Get signature reference for a document.
        /// </summary>
        private static Reference GetSignatureReference()
        {
            var reference = new Reference();
            reference.Uri = "";
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            return reference;
        }
        /// <summary>
        /// Get certificate-based key information information for document signature.
        /// </summary>
        /// <param name="certificate">Certificate.</param>
        private static KeyInfo GetCertificateKeyInfo(X509Certificate certificate)
        {
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            return keyInfo;
        }
        /// <summary>
        /// Get signed XDocument. (Dupes wrapped original. Appends signature element.)
        /// </summary>
        private static XDocument GetSignedDocument(XNode originalDocument, SignedXml signedXml)
        {
            string xml = signedXml.GetXml().OuterXml;
            var signatureElement = XElement.Parse(xml, SafeLoadOptions);
            var signedDocument = XDocument.Load(originalDocument.CreateReader(), SafeLoadOptions);

            if (signedDocument.Root == null)
            {
                throw new InvalidOperationException(
                    "Invalid XML document; no root element found.");
            }

            signedDocument.Root.Add(signatureElement);
            return signedDocument;
        }

        /// <summary>
        /// Verify the signature of a signed XML document.
        /// </summary>
        /// <param name="signedDocument">Signed document to verify.</param>
        public static bool VerifySignature(XNode signedDocument)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(signedDocument.ToString(SafeSaveOptions));

            if (document.DocumentElement == null)
            {
                throw new InvalidOperationException(
                    "Invalid XML document; no root element found.");
            }

            var signatureElement = (XmlElement)document.GetElementsByTagName("Signature")[0];
            if (signatureElement == null)
                return false;

            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signatureElement);

            return CheckSignatureWithTrustedCertificate(signedXml);
                
        }

        /// <summary>
        /// Check a loaded signature with the certificate in its key information, and that
        /// certificate itself: its key usage and its chain up to a trusted root of the machine.
        /// A signature with no certificate, or with one that is not trusted, is not valid.
        /// </summary>
        /// <param name="signedXml">Signature loaded from the signed document.</param>
        internal static bool CheckSignatureWithTrustedCertificate(SignedXml signedXml)
        {
            var certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>()
                .SelectMany(data => (data.Certificates ?? new ArrayList()).OfType<X509Certificate>())
                .FirstOrDefault();

            return certificate != null && signedXml.CheckSignature(new X509Certificate2(certificate), false);
        }
    }
}
