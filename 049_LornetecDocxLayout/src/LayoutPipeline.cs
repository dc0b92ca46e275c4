using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout;

/// <summary>
/// The facade: a source .docx in, a paginated layout out. Composes the
/// package parser with the layout engine and owns no layout logic. The
/// return is a plain <see cref="LayoutResult"/> — no handles, no disposal.
/// </summary>
public sealed class LayoutPipeline
{
    private readonly DocxParser _parser;
    private readonly LayoutEngine _engine;

    /// <param name="parser">The application layer; a new default <see cref="DocxParser"/> when omitted.</param>
    /// <param name="engine">The layout engine; a new default <see cref="LayoutEngine"/> when omitted.</param>
    /// <param name="fonts">Font environment for the default engine; cannot be combined with an explicit <paramref name="engine"/>.</param>
    public LayoutPipeline(DocxParser? parser = null, LayoutEngine? engine = null, IFontEnvironment? fonts = null)
    {
        // An explicit engine and fonts are rejected together, so fonts only ever reaches the
        // engine built below.
        if (engine is not null && fonts is not null)
        {
            throw new ArgumentException(
                "fonts cannot be combined with an explicit engine: the engine already carries its own font environment, so the one passed here would be ignored. Pass fonts alone (the pipeline builds the engine over it), or build the LayoutEngine over the environment yourself and pass only engine.",
                nameof(fonts));
        }

        _parser = parser ?? new DocxParser();
        // When neither engine nor fonts is given, the new engine receives a null environment.
        _engine = engine ?? new LayoutEngine(fonts);
    }

    /// <summary>
    /// Parsing finishes before layout starts, so a parse failure propagates and the engine is never
    /// called. Null options pass straight through to the engine.
    /// </summary>
    public LayoutResult Layout(string docxPath, LayoutOptions? options = null) =>
        _engine.Layout(_parser.Parse(docxPath), options);

    /// <summary>Lays out a document read from a stream, with default options.</summary>
    public LayoutResult Layout(Stream docx) =>
        Layout(docx, null);

    /// <summary>Stream-native <see cref="Layout(Stream)"/> with explicit options.</summary>
    public LayoutResult Layout(Stream docx, LayoutOptions? options) =>
        _engine.Layout(_parser.Parse(docx), options);
}
