namespace Lornetec.Docx.Layout.Model;

using System.Runtime.CompilerServices;

/// <summary>
/// Predicates over a <see cref="ParagraphModel"/> that decide whether the paragraph is fully hidden or
/// renders nothing visible.
/// </summary>
internal static partial class ParagraphModelPredicates
{
    /// <summary>
    /// Matches a fully hidden paragraph: its mark is <c>w:vanish</c>-hidden or lies inside a field code, and
    /// every inline is a hidden text run, a hidden field start, a hidden line-type break, any other break, a
    /// hidden tab, a soft hyphen or a field end.
    /// </summary>
    /// <param name="paragraph">The paragraph (or header/footer/text-box content) model under consideration.</param>
    public static bool IsFullyHidden(this ParagraphModel paragraph)
    {
        // A paragraph whose mark is visible and outside a field code is never fully hidden,
        // whatever its inlines hold.
        if (!paragraph.MarkRunProperties.Vanish && !paragraph.MarkInsideFieldCode)
        {
            return false;
        }

        // An empty inline list passes All, so a paragraph with only a hidden mark counts as fully
        // hidden.
        return paragraph.Inlines.All(static inline => inline switch
        {
            TextRun t => t.Properties.Vanish,
            FieldStartModel f => f.Properties.Vanish,
            Break { Kind: BreakKind.Line } b => b.RunProperties?.Vanish ?? false,
            Break => true,
            Tab tab => !IsRunVisible(tab.RunProperties),
            SoftHyphen or FieldEndModel => true,
            _ => false,
        });
    }

    /// <summary>
    /// True when the paragraph renders no visible glyphs: every inline is an empty text run, a hidden
    /// whitespace-only text run, a hidden tab, a break or a soft hyphen.
    /// </summary>
    public static bool RendersNoInk(ParagraphModel paragraph) =>
        paragraph.Inlines.All(static i => i switch
        {
            TextRun t => string.IsNullOrEmpty(t.Text)
                || (string.IsNullOrWhiteSpace(t.Text) && !IsRunVisible(t.Properties)),
            Tab tab => !IsRunVisible(tab.RunProperties),
            Break or SoftHyphen => true,
            _ => false,
        });

    /// <summary>A run without properties, or whose properties are not w:vanish, is visible.</summary>
    private static bool IsRunVisible(RunProperties? properties) => properties is null || !properties.Vanish;
}

/// <summary>
/// A paragraph block: its properties, its ordered inlines and the run properties of its paragraph mark.
/// </summary>
/// <param name="Properties">The paragraph's properties.</param>
/// <param name="Inlines">The paragraph's inline content in document order.</param>
public sealed record ParagraphModel(ParagraphProperties Properties, IReadOnlyList<Inline> Inlines) : DocumentBlock
{
    /// <summary>Run properties of the paragraph mark.</summary>
    public RunProperties MarkRunProperties { get; init; } = RunProperties.Default;

    internal bool IsNoteSeparator { get; init; }

    internal bool? MarkDirectBold { get; init; }

    internal bool MarkInsideFieldCode { get; init; }

    internal bool IsSectionMark { get; init; }

    internal bool CarriesSectionBreak { get; init; }

    internal IReadOnlyList<string> BookmarkStarts { get; init; } = Array.Empty<string>();
}
