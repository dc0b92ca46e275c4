namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>Nestable section separator (e.g. "EXHIBITS" → "EXHIBIT A" subsection).</summary>
/// <param name="Children">The nested sections and comparison entries.</param>
public sealed record AssemblySection(
    string Id,
    string Title,
    IReadOnlyList<AssemblyNode> Children)
    : AssemblyNode(Id, Title)
{
    /// <summary>The dotted auto-number (e.g. "1.2.3") when the host opts into section numbering; null otherwise.</summary>
    public string? Number { get; init; }
}
