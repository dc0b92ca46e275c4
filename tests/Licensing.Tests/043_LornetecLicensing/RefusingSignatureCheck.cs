namespace Lornetec.Licensing.Tests
{
    /// <summary>
    /// Stand-in for the publisher-key signature check: the publisher's public key is not in the
    /// repository (043's resource holds a placeholder, so the real EncryptionWrapper cannot be
    /// built), and this stand-in refuses every signature.
    /// </summary>
    public sealed class RefusingSignatureCheck : Validation.IEncryptionWrapper
    {
        public bool Verify(byte[] blob, string signatureToVerify) => false;
    }
}
