// Stand-in for the CAdES library: the validation report, one SignatureInformation per signer,
// whose SignatureVerification gives the Result (VALID or INVALID) of checking its signature.
using System.Collections.Generic;

namespace EU.Europa.EC.Markt.Dss.Validation.Report
{
    public class ValidationReport
    {
        public List<SignatureInformation> SignatureInformationList { get; } = new List<SignatureInformation>();
    }

    public class SignatureInformation
    {
        internal SignatureInformation(Result result)
        {
            SignatureVerification = new SignatureVerification(result);
        }

        public SignatureVerification SignatureVerification { get; }
    }

    public class SignatureVerification
    {
        internal SignatureVerification(Result result)
        {
            SignatureVerificationResult = result;
        }

        public Result SignatureVerificationResult { get; }
    }

    public class Result
    {
        private readonly ResultStatus status;

        internal Result(ResultStatus status)
        {
            this.status = status;
        }

        public enum ResultStatus
        {
            VALID,
            INVALID
        }

        public ResultStatus GetStatus()
        {
            return status;
        }
    }
}
