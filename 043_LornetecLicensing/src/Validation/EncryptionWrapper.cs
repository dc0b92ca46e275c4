using System;
using System.Security.Cryptography;

namespace Lornetec.Licensing.Validation;

/// <summary>
/// The RSA key is imported once and held for the lifetime of the object (the validator
/// registers this as a singleton). Verification is serialized with a lock because a
/// single RSA instance is not guaranteed safe for concurrent use.
/// </summary>
public sealed class EncryptionWrapper : IEncryptionWrapper, IDisposable
{
    private readonly RSA publicRsa = CreatePublicRsa();

    // RSA-PSS (SHA-256) is mandatory: the padding is pinned to Pss so verification
    // cannot be steered onto another padding.
    public bool Verify(byte[] blob, string signatureToVerify)
    {
        // A malformed hex string throws here, before the lock is taken.
        var signature = LicenseUtils.ConvertHexStringToByteArray(signatureToVerify);
        lock (publicRsa)
        {
            // VerifyData returns false for a wrong signature and does not throw.
            return publicRsa.VerifyData(blob, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
        }
    }

    public void Dispose() => publicRsa.Dispose();

    private static RSA CreatePublicRsa()
    {
        var rsa = RSA.Create();
        // The key is read once at construction; a malformed key makes construction itself throw.
        rsa.FromXmlString(LicenseUtils.RsaPublicKey);
        return rsa;
    }
}
