/*
 * Request and reply shapes for signing operations. Each request names a SignOperation plus text
 * data, and the variants identify the certificate either by subject or by serial number.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ixdalor.Signature.Forms.Api
{
    public class SignRequestDto
    {
        // operacao a ser realizada ( assinar, contra assinar, checar integridade)
        public SignOperation SignOperation { get; set; }
        public string Data { get; set; }
        public string Subject { get; set; }
        public string OriginalData { get; set; }
    }

    /// <summary>
    /// Passing false means uses of this type compile with a warning, not an error.
    /// </summary>
    [Obsolete("Only for use on old PdEyTdC", false)]
    public class SignRequestDtoFromLegacyTdcyPde
    {
        // operacao a ser realizada ( assinar, contra assinar, checar integridade)
        public SignOperation SignOperation { get; set; }
        public string CertSerialNumber { get; set; }
        public string Data { get; set; }
        public bool Attached { get; set; }
    }

    /// <summary>
    /// This has the same fields as the obsolete variant plus the Ticket and Operation strings, and
    /// it is not marked obsolete.
    /// </summary>
    public class SignRequestDtoFromLegacyTdcyPdeOnTowPhases
    {
        // operacao a ser realizada ( assinar, contra assinar, checar integridade)
        public SignOperation SignOperation { get; set; }
        public string CertSerialNumber { get; set; }
        public string Data { get; set; }
        public bool Attached { get; set; }
        public string Ticket { get; set; }
        public string Operation { get; set; }
    }

    public class ReturnValueFromLegacyTdcyPde
    {
        /// <summary>
        /// The lower-case property names are kept as they stand, so a serializer that uses property
        /// names emits them unchanged.
        /// </summary>
        public int codigo { get; set; }
        public string mensaje { get; set; }
    }

    public class SingleRequest
    {
        public string Data { get; set; }
    }

    /// <summary>
    /// Carries a target split into base address, controller and method, together with the data and
    /// the certificate subject.
    /// </summary>
    public class ProxiForOldIEDto
    {
        public SignOperation SignOperation { get; set; }
        public string BaseAddress { get; set; }
        public string ControllerOnServer { get; set; }
        public string MethodOnServer { get; set; }
        public string Data { get; set; }
        public string Subject { get; set; }
    }
}
