/*
 * Bundles six handling choices into one record and offers named presets. Each preset property
 * builds a new instance on every read, and the derived presets copy a base preset with `with`,
 * changing one setting.
 */
namespace Lornetec.Html.Model.Processing;

public record ProcessingOptions(
    BlockHandling BlockHandling,
    EmptyParagraphHandling EmptyParagraphHandling,
    ListHandling ListHandling,
    StrikethroughAndUnderlineHandling StrikethroughAndUnderlineHandling,
    DirectBodyContentHandling DirectBodyContentHandling = DirectBodyContentHandling.Normalise,
    InlineBoundaryWhitespace InlineBoundaryWhitespace = InlineBoundaryWhitespace.Preserve)
{
    /// <summary>
    /// Both comparison presets unwrap list containers and collapse whitespace at inline boundaries;
    /// the right-hand preset differs only in BlockHandling.
    /// </summary>
    public static ProcessingOptions CompareLeftOptions =>
        new ProcessingOptions(BlockHandling.ConvertOrFallthrough, EmptyParagraphHandling.Normalise,
            ListHandling.UnwrapListContainers,
            StrikethroughAndUnderlineHandling.ConvertToStylesSerializeElements,
            DirectBodyContentHandling.Normalise,
            InlineBoundaryWhitespace.Collapse);

    public static ProcessingOptions CompareRightOptions => CompareLeftOptions with
        {
            BlockHandling = BlockHandling.ConvertOrPreserve
        };

    /// <summary>
    /// Differs from AnnotationClearOptions only in using ConvertToStyles for strikethrough and
    /// underline.
    /// </summary>
    public static ProcessingOptions AcceptRejectOptions =>
        new ProcessingOptions(BlockHandling.Maintain, EmptyParagraphHandling.Normalise, ListHandling.None,
            StrikethroughAndUnderlineHandling.ConvertToStyles,
            DirectBodyContentHandling.Normalise,
            InlineBoundaryWhitespace.Preserve);

    public static ProcessingOptions AnnotationClearOptions =>
        new ProcessingOptions(BlockHandling.Maintain, EmptyParagraphHandling.Normalise, ListHandling.None,
            StrikethroughAndUnderlineHandling.ConvertToStylesSerializeElements,
            DirectBodyContentHandling.Normalise,
            InlineBoundaryWhitespace.Preserve);

    /// <summary>
    /// Keeps content placed directly in the body instead of normalising it; otherwise identical to
    /// AnnotationClearOptions.
    /// </summary>
    public static ProcessingOptions FragmentAnnotationClearOptions => AnnotationClearOptions with
        {
            DirectBodyContentHandling = DirectBodyContentHandling.Preserve
        };
}
