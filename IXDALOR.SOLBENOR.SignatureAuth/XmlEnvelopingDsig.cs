using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

namespace IXDALOR.SOLBENOR.SignatureAuth
{
    /// <summary>
    /// Web service Soap message signing mechanism.
    /// </summary>
    public static class XmlEnvelopingDsig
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
        /// Use this for serialization operations to avoid a <see cref="XmlException"/> caused by whitespace
        /// not being properly retained when reading from <see cref="XDocument"/>.
        /// </remarks>
        private const SaveOptions SafeSaveOptions = SaveOptions.DisableFormatting;

        /// <summary>
        /// Sign a document with XML DSig enveloping signature.
        /// </summary>
        /// <param name="originalDocument">Document to sign.</param>
        /// <param name="certificate">Certificate to sign document with.</param>
        /// <returns>Signature document that wraps the original document as a signed object.</returns>
        public static XDocument SignDocument(XDocument originalDocument,
            X509Certificate2 certificate)
        {
            if (originalDocument.Root == null)
            {
                throw new ArgumentException("Invalid XML document; no root element found.",
                    nameof(originalDocument));
            }

            var signature = GetSignature(originalDocument, certificate);
            var signedDocument = GetSignedDocument(signature);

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

            var data = new DataObject("message", "", "", xmlDocument.DocumentElement);

            signature.AddReference(GetSignatureReference());
            signature.AddObject(data);
            signature.SigningKey = certificate.PrivateKey;
            signature.KeyInfo = GetCertificateKeyInfo(certificate);
            signature.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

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
            var reference = new Reference("#message");
            reference.AddTransform(new XmlDsigExcC14NTransform());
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
        /// Get signed XDocument built from the signature element.
        /// </summary>
        private static XDocument GetSignedDocument(SignedXml signedXml)
        {
            string xml = signedXml.GetXml().OuterXml;
            return XDocument.Parse(xml, SafeLoadOptions);
        }

        /// <summary>
        /// Verify the signature of a signed XML document.
        /// </summary>
        /// <param name="signedDocument">Signed document to verify.</param>
        public static bool VerifySignature(XNode signedDocument)
        {
            var xmlDocument = new XmlDocument { PreserveWhitespace = true };
            xmlDocument.LoadXml(signedDocument.ToString(SafeSaveOptions));

            if (xmlDocument.DocumentElement == null)
            {
                throw new InvalidOperationException(
                    "Invalid XML document; no root element found.");
            }

            var signedXml = new SignedXml(xmlDocument);
            signedXml.LoadXml(xmlDocument.DocumentElement);

            return XmlEnvelopedDsig.CheckSignatureWithTrustedCertificate(signedXml);
        }
        /// <summary>
        /// Verify the signature of a signed XML document.
        /// </summary>
        /// <param name="document">Document to verify.</param>
        public static bool VerifySignature(XmlDocument document)
        {
            if (document.DocumentElement == null)
            {
                throw new InvalidOperationException(
                    "Invalid XML document; no root element found.");
            }

            var signedXml = new SignedXml(document);
            signedXml.LoadXml(document.DocumentElement);

            return XmlEnvelopedDsig.CheckSignatureWithTrustedCertificate(signedXml);
        }
    }
}
