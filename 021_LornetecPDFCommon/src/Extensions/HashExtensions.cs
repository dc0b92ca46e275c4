using System;
using System.IO;
using System.Security.Cryptography;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Content hashes used as identity keys for documents: the SHA-256 digest as lowercase hex, so equal
/// bytes give equal keys whether they come from memory or from a stream.
/// </summary>
internal static class HashExtensions
{
    public static string GetHashFromBytes(this byte[] bytes)
    {
        using var sha = SHA256.Create();
        return Convert.ToHexString(sha.ComputeHash(bytes)).ToLowerInvariant();
    }

    /// <summary>Reads the stream from its current position to the end.</summary>
    public static string GetHashFromByteStream(this Stream stream)
    {
        using var sha = SHA256.Create();
        return Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();
    }
}
