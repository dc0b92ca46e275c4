using Lornetec.Opc;

namespace Lornetec.Docx.Format;

/// <summary>
/// Options controlling how a DOCX document is opened, including
/// resource limits enforced while reading the underlying package.
/// </summary>
public sealed record DocxOpenOptions
{
    /// <summary>
    /// Resource limits enforced while reading the DOCX package.
    /// Defaults to <see cref="OpcReadLimits.Default"/>.
    /// </summary>
    public OpcReadLimits Limits { get; init; } = OpcReadLimits.Default;
}
