// Stand-in for the CAdES library: builds a CAdES-BES CMS SignedData with BouncyCastle.
// ToBeSigned gives the DER of the signed attributes (content type, message digest, signing time,
// ESS signing certificate); SignDocument puts those attributes, the signature value made over
// them, the signing certificate and its chain into the SignedData, holding the content only
// for ENVELOPED packaging.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Time = Org.BouncyCastle.Asn1.Cms.Time;

namespace EU.Europa.EC.Markt.Dss.Signature.Cades
{
    public class CAdESService
    {
        public byte[] ToBeSigned(Document document, SignatureParameters parameters)
        {
            return SignedAttributes(document, parameters).GetEncoded(Asn1Encodable.Der);
        }

        public Document SignDocument(Document document, SignatureParameters parameters, byte[] signatureValue)
        {
            var signer = DotNetUtilities.FromX509Certificate(parameters.SigningCertificate);
            var digestAlgorithm = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(parameters.DigestAlgorithm.ToString()), DerNull.Instance);
            var signerInfo = new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(signer.IssuerDN, signer.SerialNumber)),
                digestAlgorithm,
                SignedAttributes(document, parameters),
                new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(signatureValue),
                (Asn1Set)null);

            var certificates = new Asn1EncodableVector();
            certificates.Add(signer.CertificateStructure);
            foreach (var certificate in parameters.CertificateChain)
            {
                if (!certificate.Equals(parameters.SigningCertificate))
                {
                    certificates.Add(X509CertificateStructure.GetInstance(certificate.RawData));
                }
            }

            Asn1Encodable content = null;
            if (parameters.SignaturePackaging == SignaturePackaging.ENVELOPED)
            {
                content = new DerOctetString(document.ReadAll());
            }
            var signedData = new SignedData(
                new DerSet(digestAlgorithm),
                new ContentInfo(CmsObjectIdentifiers.Data, content),
                new DerSet(certificates),
                null,
                new DerSet(signerInfo));
            return new InMemoryDocument(new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetEncoded(Asn1Encodable.Der));
        }

        private static Asn1Set SignedAttributes(Document document, SignatureParameters parameters)
        {
            byte[] messageDigest = DigestUtilities.CalculateDigest(parameters.DigestAlgorithm.ToString(), document.ReadAll());
            byte[] certificateHash = DigestUtilities.CalculateDigest("SHA1", parameters.SigningCertificate.RawData);
            return new DerSet(
                new Attribute(CmsAttributes.ContentType, new DerSet(CmsObjectIdentifiers.Data)),
                new Attribute(CmsAttributes.MessageDigest, new DerSet(new DerOctetString(messageDigest))),
                new Attribute(CmsAttributes.SigningTime, new DerSet(new Time(parameters.SigningDate))),
                new Attribute(PkcsObjectIdentifiers.IdAASigningCertificate, new DerSet(new SigningCertificate(new EssCertID(certificateHash)))));
        }
    }
}
