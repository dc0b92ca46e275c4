using System.Diagnostics.CodeAnalysis;
namespace Lornetec.Docx.Layout.Engine;
/// <summary>
/// A position back in the source document: which part, which
/// paragraph, how far in.
/// </summary>
[Experimental("DXL0001")]
public readonly record struct SourcePosition
{
    public string Part { get; init; }

    public string ParaId { get; init; }

    /// <summary>
    /// Counted from the start of the paragraph named by ParaId.
    /// </summary>
    public int Offset { get; init; }
}
