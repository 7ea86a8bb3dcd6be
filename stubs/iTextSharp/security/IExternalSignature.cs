// Stand-in for iTextSharp 5's iTextSharp.text.pdf.security.IExternalSignature: signs the bytes given
// with a private key kept out of this library. MakeSignature hands it on to BouncyCastle's CMS generator.

namespace iTextSharp.text.pdf.security
{
    public interface IExternalSignature
    {
        string GetHashAlgorithm();

        string GetEncryptionAlgorithm();

        byte[] Sign(byte[] message);
    }
}
