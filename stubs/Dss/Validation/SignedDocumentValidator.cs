// Stand-in for the CAdES library: validates a CMS SignedData with BouncyCastle. The signed content
// is the one the SignedData holds or, for a detached signature, ExternalContent; a signature is
// VALID only when its message digest and its signature value check against the signer's
// certificate carried in the SignedData.
using System;
using EU.Europa.EC.Markt.Dss.Validation.Report;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace EU.Europa.EC.Markt.Dss.Validation
{
    public class SignedDocumentValidator
    {
        private readonly Document document;

        private SignedDocumentValidator(Document document)
        {
            this.document = document;
        }

        public TrustedListCertificateVerifier CertificateVerifier { get; set; }

        public Document ExternalContent { get; set; }

        public static SignedDocumentValidator FromDocument(Document document)
        {
            return new SignedDocumentValidator(document);
        }

        public ValidationReport ValidateDocument()
        {
            var signedData = new CmsSignedData(document.ReadAll());
            if (signedData.SignedContent == null)
            {
                signedData = new CmsSignedData(new CmsProcessableByteArray(ExternalContent.ReadAll()), document.ReadAll());
            }

            var report = new ValidationReport();
            foreach (SignerInformation signer in signedData.GetSignerInfos().GetSigners())
            {
                var status = Result.ResultStatus.INVALID;
                foreach (X509Certificate certificate in signedData.GetCertificates().EnumerateMatches(signer.SignerID))
                {
                    try
                    {
                        if (signer.Verify(certificate))
                        {
                            status = Result.ResultStatus.VALID;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                report.SignatureInformationList.Add(new SignatureInformation(new Result(status)));
            }
            return report;
        }
    }
}
