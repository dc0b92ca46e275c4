namespace Lornetec.Bind.Pdf;

using System;
using System.Security.Cryptography;

/// <summary>
/// Identity of an image: a SHA-256 digest of its encoded bytes, as lowercase hex with a
/// "sha256:" prefix.
/// </summary>
internal static class ImageHashes
{
    /// <summary>
    /// Identical encoded bytes give the same identity; the same pixels encoded differently do not.
    /// </summary>
    public static string Of(ReadOnlySpan<byte> encoded)
        => "sha256:" + Convert.ToHexStringLower(SHA256.HashData(encoded));
}
