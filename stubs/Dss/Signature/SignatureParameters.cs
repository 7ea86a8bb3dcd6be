// Stand-in for the CAdES library: the parameters of a signature (packaging, format, signing
// certificate and chain, signing time, digest algorithm) that CAdESService reads.
using System;
using System.Security.Cryptography.X509Certificates;

namespace EU.Europa.EC.Markt.Dss.Signature
{
    public enum SignaturePackaging
    {
        DETACHED,
        ENVELOPED
    }

    public enum SignatureFormat
    {
        CAdES_BES
    }

    public class SignatureParameters
    {
        public SignaturePackaging SignaturePackaging { get; set; }
        public SignatureFormat SignatureFormat { get; set; }
        public X509Certificate2 SigningCertificate { get; set; }
        public X509Certificate2[] CertificateChain { get; set; }
        public DateTime SigningDate { get; set; }
        public DigestAlgorithm DigestAlgorithm { get; set; }
    }
}
