namespace Ixdalor.Signature.Forms.Api
{
    /// <summary>
    /// The operation a request asks for; each action refuses a request that names another.
    /// </summary>
    public enum SignOperation
    {
        Sign,
        Verify,
        ProxyForOldIE
    }
}
