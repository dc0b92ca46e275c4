namespace Lornetec.Docx.Layout.Model;

using System;

using System.Collections.Generic;

/// <summary>
/// Section column geometry: the <see cref="Columns"/> of the section and whether a separator line
/// is drawn between them.
/// </summary>
public sealed record ColumnLayout(IReadOnlyList<ColumnSpec> Columns, bool Separator)
{
    /// <summary>Number of columns in the section.</summary>
    public int Count => this.Columns.Count;

    /// <summary>Single equal column with no separator (default / no <c>cols</c> element).</summary>
    public static ColumnLayout Single { get; } = new([new ColumnSpec(double.NaN, 0)], false);
}
