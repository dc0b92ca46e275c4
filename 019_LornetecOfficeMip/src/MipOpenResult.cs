using System;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
using JetBrains.Annotations;

namespace Lornetec.Office.Mip;

/// <summary>Marker for whole-file open results.</summary>
[PublicAPI]
public abstract record MipOpenResult
{
    /// <summary>Not RMS-protected; original file unchanged.</summary>
    [PublicAPI]
    public sealed record NotProtected([NotNull] string Evidence) : MipOpenResult;

    /// <summary>Decrypted to a staging directory.</summary>
    [PublicAPI]
    public sealed record Decrypted(
        [NotNull] FilePath Plaintext,
        [NotNull] Directory TargetDirectory,
        [NotNull] MipProtectionInfo Protection,
        [NotNull] string DecryptedAs) : MipOpenResult;

    /// <summary>Sniffed as protected but could not be decrypted.</summary>
    [PublicAPI]
    public sealed record Failed([NotNull] MipFailureKind Kind, [NotNull] Exception Cause) : MipOpenResult;
}
