using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Bind.Worker.Contracts;

/// <summary>
/// SHA-256 as the contract spells it: 64 lowercase hex — one definition,
/// so every store and validation shares a check.
/// </summary>
public static class Sha256Hex
{
    /// <summary>
    /// SHA-256 gives 32 bytes, so 64 hex characters, and ToHexStringLower keeps them lowercase.
    /// Every hash from Of, for any input, passes IsValid.
    /// </summary>
    public static string Of(ReadOnlySpan<byte> bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    /// <summary>Hashes a whole stream, read in chunks, never held.</summary>
    public static string Of(Stream stream) => Convert.ToHexStringLower(SHA256.HashData(stream));

    /// <summary>
    /// Hashes a whole stream without holding it or blocking.
    /// </summary>
    public static async Task<string> OfAsync(Stream stream, CancellationToken ct) =>
        Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false));

    /// <summary>
    /// The one test: a value is exactly 64 lowercase hex.
    /// </summary>
    public static bool IsValid([System.Diagnostics.CodeAnalysis.NotNullWhen(true)] string? hash) =>
        hash is { Length: 64 } && hash.All(char.IsAsciiHexDigitLower);
}
