/*
 * Produces CAdES-BES signatures over a byte array and validates them with the DSS library. The two
 * signing methods are identical apart from packaging: detached output holds only the signature,
 * while enveloped output also embeds the message. Each method finds the certificate by subject,
 * reads its key from a CAPI token and asks the service for the bytes to sign. It then signs those
 * bytes with the token and has the service assemble the final signature from that value.
 * Verification receives the original message separately so that it can check detached signatures.
 */
using EU.Europa.EC.Markt.Dss;
using EU.Europa.EC.Markt.Dss.Signature;
using EU.Europa.EC.Markt.Dss.Signature.Cades;
using EU.Europa.EC.Markt.Dss.Signature.Token;
using EU.Europa.EC.Markt.Dss.Validation;
using EU.Europa.EC.Markt.Dss.Validation.Report;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Ixdalor.Signature.Forms.Wrappers
{
    public class CadesServiceWrapper
    {
        public static byte[] SignWithCades_Bes_Deattached(string subject, byte[] message)
        {
            var signatureToken = new MSCAPISignatureToken();
            var store = new CertificateStoreWrapper();
            // GetCertificateBySubject throws ArgumentException for an empty subject and
            // CertificateNotFoundException when no certificate has exactly this subject.
            signatureToken.Cert = store.GetCertificateBySubject(subject);    
            // The first key entry the token exposes is used, and First() throws if it exposes
            // none.
            IDssPrivateKeyEntry privateKey = signatureToken.GetKeys().First();            
            Document toBeSigned = new InMemoryDocument(message);
            var parameters = new SignatureParameters();
            CAdESService service = new CAdESService();
            // With detached packaging, the message is not included in the output, so the verifier
            // needs it as external content.
            parameters.SignaturePackaging = SignaturePackaging.DETACHED;
            parameters.SignatureFormat = SignatureFormat.CAdES_BES;
            parameters.SigningCertificate = privateKey.GetCertificate();
            parameters.CertificateChain = privateKey.GetCertificateChain();
            // The local signing time becomes one of the signed attributes, so it is part of what
            // dataToSign covers.
            parameters.SigningDate = DateTime.Now;
            parameters.DigestAlgorithm = DigestAlgorithm.SHA256;
            // ToBeSigned returns the encoded signed attributes rather than the raw message, and
            // the token signs these with SHA-256.
            var dataToSign = service.ToBeSigned(toBeSigned, parameters);
            byte[] signatureValue = signatureToken.Sign(dataToSign, parameters.DigestAlgorithm, privateKey);
            // SignDocument must receive the same document and parameters that ToBeSigned used, or
            // the signature value will not match the signed attributes.
            var signature = service.SignDocument(toBeSigned, parameters, signatureValue);
            using (var signedfile = signature.OpenStream())
            {
                // The output buffer is sized from the stream length and filled with a single Read
                // call.
                byte[] output = new byte[signedfile.Length];
                signedfile.Read(output, 0, (Int32)signedfile.Length);
                return output;
            }
        }
       
        public static byte[] SignWithCades_Bes_Attached(string subject, byte[] message)
        {
            var signatureToken = new MSCAPISignatureToken();
            var store = new CertificateStoreWrapper();           
            signatureToken.Cert = store.GetCertificateBySubject(subject);     
            IDssPrivateKeyEntry privateKey = signatureToken.GetKeys().First();            
            Document toBeSigned = new InMemoryDocument(message);
            var parameters = new SignatureParameters();
            CAdESService service = new CAdESService();
            // With enveloped packaging, the message is embedded in the signature output.
            parameters.SignaturePackaging = SignaturePackaging.ENVELOPED;
            parameters.SignatureFormat = SignatureFormat.CAdES_BES;
            parameters.SigningCertificate = privateKey.GetCertificate();
            parameters.CertificateChain = privateKey.GetCertificateChain();
            parameters.SigningDate = DateTime.Now;
            parameters.DigestAlgorithm = DigestAlgorithm.SHA256;
            var dataToSign = service.ToBeSigned(toBeSigned, parameters);
            byte[] signatureValue = signatureToken.Sign(dataToSign, parameters.DigestAlgorithm, privateKey);
            var signature = service.SignDocument(toBeSigned, parameters, signatureValue);
            using (var signedfile = signature.OpenStream())
            {
                byte[] output = new byte[signedfile.Length];
                signedfile.Read(output, 0, (Int32)signedfile.Length);
                return output;
            }
        }

        public static bool VerifyWithCades_Bes(string subject,byte[] message,byte[] originalMessage)
        {
            
            InMemoryDocument signedDocument = new InMemoryDocument(message);
            Document originalDocument = new InMemoryDocument(originalMessage);
            var validator = SignedDocumentValidator.FromDocument(signedDocument);
            var certVerifier = new TrustedListCertificateVerifier();
            validator.CertificateVerifier = certVerifier;
            // External content is used to check detached signatures, whose data is not inside the
            // signed file.
            validator.ExternalContent = originalDocument;
            var result = validator.ValidateDocument();
            // Only the first signature found is judged, and a file with no signatures gives false.
            return result.SignatureInformationList.Count > 0 && result.SignatureInformationList[0].SignatureVerification.SignatureVerificationResult.GetStatus() == Result.ResultStatus.VALID;
        }

    }
}
