// Stand-in for iTextSharp 5's iTextSharp.text.pdf.security.CryptoStandard; MakeSignature makes CAdES
// signatures (/SubFilter /ETSI.CAdES.detached) with BouncyCastle.

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard
    {
        CADES
    }
}
