/*
 * Plain exception type, made either empty or with a message that Exception keeps.
 */
using System;

namespace Ixdalor.Signature.Forms.Api.Exceptions
{
    public class CertificateNotFoundException : Exception
    {
        public CertificateNotFoundException()
        {
        }

        public CertificateNotFoundException(string message) : base(message)
        {
        }
    }
}
