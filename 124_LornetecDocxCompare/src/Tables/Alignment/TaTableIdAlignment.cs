using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Tables.Alignment;

/// <summary>
/// Id-based counterpart of TaTableAlignment.
/// </summary>
internal sealed record TaTableIdAlignment(IReadOnlyList<TaTableIdMatch> TableMatches)
{
    /// <summary>
    /// Paired table matches produced by <see cref="TaTableIdAligner"/>.
    /// </summary>
    public IReadOnlyList<TaTableIdMatch> TableMatches { get; init; } = TableMatches;
}
