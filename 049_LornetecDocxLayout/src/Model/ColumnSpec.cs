namespace Lornetec.Docx.Layout.Model;


/// <summary>
/// One section column. <c>SpaceAfter</c> is the gap to the right of this column.
/// </summary>
public sealed record ColumnSpec(double Width, double SpaceAfter);
