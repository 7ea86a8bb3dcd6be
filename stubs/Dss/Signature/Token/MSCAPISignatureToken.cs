// Stand-in for the CAdES library: a signature token over a certificate of the store. Its one key
// entry gives the certificate and the chain built from the store; Sign signs the bytes with the
// certificate's RSA private key.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EU.Europa.EC.Markt.Dss.Signature.Token
{
    public interface IDssPrivateKeyEntry
    {
        X509Certificate2 GetCertificate();
        X509Certificate2[] GetCertificateChain();
    }

    public class MSCAPISignatureToken
    {
        public X509Certificate2 Cert { get; set; }

        public IList<IDssPrivateKeyEntry> GetKeys()
        {
            return new List<IDssPrivateKeyEntry> { new KeyEntry(Cert) };
        }

        public byte[] Sign(byte[] bytes, DigestAlgorithm digestAlgorithm, IDssPrivateKeyEntry keyEntry)
        {
            var key = (RSACryptoServiceProvider)Cert.PrivateKey;
            return key.SignData(bytes, digestAlgorithm.ToString());
        }

        private class KeyEntry : IDssPrivateKeyEntry
        {
            private readonly X509Certificate2 certificate;

            public KeyEntry(X509Certificate2 certificate)
            {
                this.certificate = certificate;
            }

            public X509Certificate2 GetCertificate()
            {
                return certificate;
            }

            public X509Certificate2[] GetCertificateChain()
            {
                var chain = new X509Chain();
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.Build(certificate);
                return chain.ChainElements.Cast<X509ChainElement>().Select(e => e.Certificate).ToArray();
            }
        }
    }
}
