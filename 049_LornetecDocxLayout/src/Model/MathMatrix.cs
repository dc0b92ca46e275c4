using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Tabular structure (<c>m:m</c>).
/// </summary>
/// <param name="Rows">The cells of the matrix, row by row.</param>
/// <param name="ColumnGap">Gap between columns; <see langword="null"/> when not given.</param>
/// <param name="RowSpacing">How adjacent rows are spaced; <see langword="null"/> when not given.</param>
internal sealed record MathMatrix(
    IReadOnlyList<IReadOnlyList<MathArgument>> Rows,
    int? ColumnGap = null,
    MathRowSpacing? RowSpacing = null
) : MathNode;
