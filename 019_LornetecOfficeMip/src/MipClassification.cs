/*
 * Holds one sniff outcome: detected file class, optional evidence text and a completion flag.
 */
using JetBrains.Annotations;

namespace Lornetec.Office.Mip;

/// <summary>Synchronous sniff result.</summary>
[PublicAPI]
public sealed record MipClassification(
    MipFileClass Class,
    [CanBeNull] string Evidence,
    bool SniffCompleted)
{
    /// <summary>
    /// True only for RmsProtected; every other class gives false.
    /// </summary>
    public bool IsRmsProtected => Class == MipFileClass.RmsProtected;
}
