// Stand-in for iTextSharp 5's iTextSharp.text.pdf.security.X509Certificate2Signature: RSA signature
// with the certificate's own private key (from the store), handed on to .NET's RSA.

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace iTextSharp.text.pdf.security
{
    public class X509Certificate2Signature : IExternalSignature
    {
        private readonly X509Certificate2 certificate;
        private readonly string hashAlgorithm;

        // hashAlgorithm as "SHA-1", "SHA-256", ...
        public X509Certificate2Signature(X509Certificate2 certificate, string hashAlgorithm)
        {
            this.certificate = certificate;
            this.hashAlgorithm = hashAlgorithm;
        }

        public string GetHashAlgorithm()
        {
            return hashAlgorithm;
        }

        public string GetEncryptionAlgorithm()
        {
            return "RSA";
        }

        public byte[] Sign(byte[] message)
        {
            var rsa = (RSA)certificate.PrivateKey;
            var hashName = new HashAlgorithmName(hashAlgorithm.Replace("-", ""));
            return rsa.SignData(message, hashName, RSASignaturePadding.Pkcs1);
        }
    }
}
