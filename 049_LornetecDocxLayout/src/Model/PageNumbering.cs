namespace Lornetec.Docx.Layout.Model;



/// <summary>
/// Section page-number formatting: number format and the first page number (<c>w:pgNumType</c>).
/// </summary>
public sealed record PageNumbering(NumberFormat? Format, int? Start)
{
    /// <summary>
    /// Null format and start leave numbering to the surrounding default.
    /// </summary>
    public static PageNumbering None { get; } = new(null, null);
}
