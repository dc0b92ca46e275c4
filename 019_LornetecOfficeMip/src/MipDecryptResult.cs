using Lornetec.Utilities.NetStandard.Files;
using JetBrains.Annotations;

namespace Lornetec.Office.Mip;

/// <summary>Synchronous handler output.</summary>
[PublicAPI]
public sealed record MipDecryptResult(
    [NotNull] string DecryptedPath,
    [CanBeNull] string SuggestedFileName,
    [CanBeNull] MipProtectionInfo Protection,
    [CanBeNull] string DecryptedAs = null);
