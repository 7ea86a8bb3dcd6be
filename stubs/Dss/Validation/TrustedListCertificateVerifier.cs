// Stand-in for the CAdES library: the trusted-list certificate verifier. It fetches no trusted
// list and checks nothing; SignedDocumentValidator only holds it.
namespace EU.Europa.EC.Markt.Dss.Validation
{
    public class TrustedListCertificateVerifier
    {
    }
}
