using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Maps laid-out text back to its place in the docx.
/// </summary>
[Experimental("DXL0001")]
public sealed class SourceMap
{
    internal static SourceMap Shared { get; } = new();

    /// <summary>
    /// The private constructor leaves Shared as the only instance.
    /// </summary>
    private SourceMap() { }

    public SourcePosition? Locate(RunFrame run, int textIndex) => null;

    public IReadOnlyList<SourceMapping> MappingsOf(RunFrame run)
    {
        return null;
    }
}
