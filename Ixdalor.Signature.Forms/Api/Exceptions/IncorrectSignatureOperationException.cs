/*
 * Exception type with only the default constructor, so it carries no message.
 */
using System;

namespace Ixdalor.Signature.Forms.Api.Exceptions
{
    public class IncorrectSignatureOperationException : Exception
    {
    }
}
