using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Drawing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Parses the floating anchored objects a run may carry — a DrawingML <c>w:drawing</c>
/// and a legacy <c>w:pict</c>/<c>w:object</c> VML shape, text box, or OLE object — into
/// <see cref="FloatingAnchor"/>, and the inline text boxes and shapes those elements may hold.
/// </summary>
internal static class AnchoredObjectParser
{
    /// <summary>Parses the body block story children of a container, used for a text box or a
    /// VML-wrapped object's content.</summary>
    public delegate IReadOnlyList<DocumentBlock> StoryParser(OpenXmlElement container, string sourcePath);

    /// <summary>Resolves a DrawingML image relationship (<c>r:embed</c> or <c>r:link</c>) to a
    /// decoded raster, or <c>null</c> when the part is not a usable raster.</summary>
    public delegate ImageRef? ImageResolver(string relationshipId, string sourcePath);

    /// <summary>
    /// Parses an anchored object into an anchor, or returns <c>false</c> when the element is not a
    /// <c>w:drawing</c>, <c>w:pict</c> or <c>w:object</c>.
    /// </summary>
    public static bool TryParse(OpenXmlElement child, string sourcePath, List<Diagnostic> diagnostics,
        StoryParser parseStory, ImageResolver resolveImage, out FloatingAnchor? anchor,
        ThemeColors? theme = null)
    {
        // A missing theme falls back to the Office default only for DrawingML. The VML parsers
        // take no theme.
        anchor = child.LocalName switch
        {
            "drawing" => DrawingMlAnchorParser.ParseDrawing(child, sourcePath, diagnostics, parseStory, resolveImage, theme ?? ThemeColors.OfficeDefault),
            "pict" => VmlAnchorParser.ParsePict(child, sourcePath, diagnostics, parseStory, resolveImage),
            "object" => VmlAnchorParser.ParseObject(child, sourcePath, diagnostics, parseStory, resolveImage),
            _ => null,
        };
        // True means the element belonged to an anchored-object type, not that parsing succeeded.
        // A drawing, pict or object can return true while anchor is still null. Callers should
        // check anchor before use.
        return child.LocalName is "drawing" or "pict" or "object";
    }

    /// <summary>
    /// Parses an inline text box into the anchor-free content inventory it carries, or <c>null</c>
    /// when the element is not an inline text box.
    /// </summary>
    public static InlineTextBoxModel? ParseInlineTextBox(OpenXmlElement child, string sourcePath, List<Diagnostic> diagnostics,
        StoryParser parseStory, ThemeColors? theme = null) =>
        child.LocalName switch
        {
            "drawing" => DrawingMlAnchorParser.ParseInlineDrawingTextBox(child, sourcePath, diagnostics, parseStory, theme ?? ThemeColors.OfficeDefault),
            "pict" => VmlAnchorParser.ParseInlineVmlTextBox(child, sourcePath, diagnostics, parseStory),
            "object" => VmlAnchorParser.ParseInlineVmlTextBox(child, sourcePath, diagnostics, parseStory),
            _ => null,
        };

    /// <summary>
    /// Parses a supported inline shape into geometry plus expanded fills, or <c>null</c> when the
    /// element is not a recognized inline shape.
    /// </summary>
    public static InlineShapeModel? ParseInlineShape(OpenXmlElement child, string sourcePath, List<Diagnostic> diagnostics,
        StoryParser parseStory, ImageResolver resolveImage,
        ThemeColors? theme = null) =>
        child.LocalName switch
        {
            "drawing" => DrawingMlAnchorParser.ParseInlineDrawingShape(child, sourcePath, diagnostics, parseStory, resolveImage, theme ?? ThemeColors.OfficeDefault),
            "pict" => VmlAnchorParser.ParseInlineVmlShape(child, sourcePath, diagnostics, parseStory, resolveImage),
            "object" => VmlAnchorParser.ParseInlineVmlShape(child, sourcePath, diagnostics, parseStory, resolveImage),
            _ => null,
        };
}
