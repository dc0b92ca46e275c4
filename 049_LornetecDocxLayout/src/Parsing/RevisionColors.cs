using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Deterministic Word revision colors used for inserted, deleted, and moved text.
/// </summary>
internal static class RevisionColors
{
    /// <summary>Word's default revision color for wholly inserted text or a pure cell insertion.</summary>
    public static readonly ColorRgb Insertion = new(46, 151, 211);

    /// <summary>Word's default revision color for wholly deleted text or a pure cell deletion.</summary>
    public static readonly ColorRgb Deletion = new(181, 8, 46);

    /// <summary>Word's default revision color for moved source and destination text.</summary>
    public static readonly ColorRgb Move = new(44, 98, 52);

    /// <summary>The revision color for formatting changes.</summary>
    public static readonly ColorRgb FormattingChange = new(0, 100, 0);

    /// <summary>The fill for a fully deleted cell: Deletion at 20% over white.</summary>
    public static readonly ColorRgb DeletedCellFill =
        Mix(Deletion, 0.2);

    /// <summary>
    /// Computed once from the fixed fill, e.g. (240, 206, 213) gives "F0CED5".
    /// </summary>
    private static readonly string s_deletedCellFillHex =
        $"{DeletedCellFill.R:X2}{DeletedCellFill.G:X2}{DeletedCellFill.B:X2}";

    /// <summary>Uppercase RGB hex (<c>RRGGBB</c>) of <see cref="DeletedCellFill"/>.</summary>
    public static string DeletedCellFillHex => s_deletedCellFillHex;

    /// <summary>
    /// Blends toward white: each channel is c*w + 255*(1-w), rounded. Deletion (181, 8, 46) at 0.2
    /// gives 36.2+204=240, 1.6+204=205.6→206 and 9.2+204=213.2→213. The weight must stay in 0..1 or
    /// the byte cast can wrap.
    /// </summary>
    private static ColorRgb Mix(ColorRgb color, double weight) =>
        new((byte)Math.Round(color.R * weight + 255.0 * (1.0 - weight)),
            (byte)Math.Round(color.G * weight + 255.0 * (1.0 - weight)),
            (byte)Math.Round(color.B * weight + 255.0 * (1.0 - weight)));

    /// <summary>
    /// The renderer's revision color for <paramref name="kind"/>: deletion red,
    /// insertion blue, move green for both move sides, and black for
    /// <see cref="RevisionKind.None"/>.
    /// </summary>
    public static ColorRgb ForKind(RevisionKind kind) => kind switch
    {
        RevisionKind.Delete => Deletion,
        RevisionKind.Insert => Insertion,
        RevisionKind.MoveFrom or RevisionKind.MoveTo => Move,
        _ => ColorRgb.Black,
    };
}
