using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The single object passed around the layout pipeline. <see cref="Fonts"/> and <see cref="Document"/>
/// are always-present facilities. Keeping them together preserves one threaded context, usable by
/// the entire layout pipeline.
/// </summary>
internal sealed class LayoutContext
{
    /// <summary>
    /// Per-(typeface, size) cache of font metrics. The font environment returns fresh vertical
    /// metrics on every call, so without the cache the query is re-run for each use of the same font.
    /// </summary>
    private readonly Dictionary<(SkiaSharp.SKTypeface typeface, double sizePoints), FontMetrics>
        _metricsCache = [];

    /// <summary>
    /// The per-cell column content of each table, keyed by the shared table model. Shared by scratch
    /// contexts so each speculative pagination pass does not re-measure every table it touches.
    /// </summary>
    private readonly Dictionary<TableModel, RawColumnContent> _tableColumnContentCache =
        new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// The fitted height of each inline text box content, keyed by the shared box model.
    /// </summary>
    private readonly Dictionary<InlineTextBoxModel, double> _inlineTextBoxFitHeightCache =
        new(ReferenceEqualityComparer.Instance);

    /// <summary>The (code, source path) keys of diagnostics already reported once.</summary>
    private readonly HashSet<(string Code, string SourcePath)> _reportedOnce = [];

    /// <summary>
    /// The compatibility flags of <see cref="Document"/>, resolved once on first access.
    /// </summary>
    private LayoutCompatibility? _compatibility;

    /// <summary>The compatibility flags of the current document, resolved once on first access.</summary>
    public LayoutCompatibility Compatibility =>
        _compatibility ??= LayoutCompatibility.Resolve(Document);

    public LayoutContext() { }

    /// <summary>Scratch contexts share the caches with their parent — see <see cref="CreateScratch"/>.</summary>
    private LayoutContext(
        Dictionary<(SkiaSharp.SKTypeface typeface, double sizePoints), FontMetrics> sharedMetricsCache,
        Dictionary<TableModel, RawColumnContent> sharedTableColumnContentCache,
        Dictionary<InlineTextBoxModel, double> sharedInlineTextBoxFitHeightCache)
    {
        // The scratch context holds the very same dictionary instances as its parent, so entries
        // computed during a discarded pass stay available to the real pass.
        _metricsCache = sharedMetricsCache;
        _tableColumnContentCache = sharedTableColumnContentCache;
        _inlineTextBoxFitHeightCache = sharedInlineTextBoxFitHeightCache;
    }

    /// <summary>The font environment.</summary>
    public required IFontEnvironment Fonts { get; init; }

    /// <summary>The document.</summary>
    public required DocumentModel Document { get; init; }

    /// <summary>
    /// Required, so each context owns an explicit list; scratch contexts receive a fresh empty one,
    /// while the once-set starts empty per context too.
    /// </summary>
    public required List<Diagnostic> Diagnostics { get; init; }

    /// <summary>
    /// Whether the document default East Asian font resolves to an East Asian typeface.
    /// </summary>
    /// <remarks>
    /// Tri-state cache: <see langword="null"/> until the first query, since the answer is fixed
    /// for the whole layout pass.
    /// </remarks>
    private bool? _eastAsianDefaultFontFace;
    /// <summary>
    /// The null-coalescing assignment caches false as well as true, so the font is resolved at most
    /// once per context; a scratch context starts with its own empty value and resolves again.
    /// </summary>
    public bool EastAsianDefaultFontFace => _eastAsianDefaultFontFace ??=
        !Document.EastAsianDefaultFontIsLatinThemeReference
        && Document.DefaultRun.RealEastAsianFontFamily is { } eastAsian
        && FontClassification.IsEastAsian(Fonts.Resolve(eastAsian, false, false).Typeface);

    /// <summary>
    /// Adds <paramref name="diagnostic"/> unless one with the same code and source path was already
    /// recorded. A source path identifies a distinct construct, so a construct can warn once per
    /// layout however often the pipeline re-encounters it during speculative pagination.
    /// </summary>
    public bool AddDiagnosticOnce(Diagnostic diagnostic)
    {
        // HashSet.Add returns false for a key already present, which is the only path that drops
        // the diagnostic; the key is recorded before the list append, so the two stay paired for
        // TruncateDiagnosticsTo.
        if (!_reportedOnce.Add((diagnostic.Code, diagnostic.SourcePath!)))
        {
            return false;
        }

        Diagnostics.Add(diagnostic);
        return true;
    }

    /// <summary>
    /// Forgets the warn-once keys behind the given diagnostics, so the next pass re-warns.
    /// </summary>
    internal void ForgetOnceKeys(IEnumerable<(string Code, string SourcePath)> keys)
    {
        foreach (var key in keys)
        {
            _reportedOnce.Remove(key);
        }
    }

    /// <summary>
    /// Removes every diagnostic recorded at or after <paramref name="retainedCount"/>, forgetting
    /// the warn-once keys that belong only to the removed diagnostics. Keys shared with a retained
    /// diagnostic are kept, so a construct that warned both before and inside the truncated window
    /// still warns exactly once. The rollback half of speculative layout.
    /// </summary>
    internal void TruncateDiagnosticsTo(int retainedCount)
    {
        // Nothing past the retained count means nothing to roll back; a count at or above the list
        // size leaves both the list and the once-set untouched.
        if (retainedCount >= Diagnostics.Count)
        {
            return;
        }

        // A set, so a key repeated inside the removed window is forgotten once. For example, with
        // five diagnostics and retainedCount 3, indexes 3 and 4 are examined; if index 4 shares
        // its key with index 1, only index 3's key is forgotten.
        var removedKeys = new HashSet<(string Code, string SourcePath)>();
        for (var i = retainedCount; i < Diagnostics.Count; i++)
        {
            removedKeys.Add((Diagnostics[i].Code, Diagnostics[i].SourcePath!));
        }

        // Only keys seen in the removed tail are candidates; a key that also appears in a retained
        // diagnostic stays in the once-set, so that construct does not warn a second time. The
        // loop stops early once no candidates remain.
        for (var i = 0; i < retainedCount && removedKeys.Count > 0; i++)
        {
            removedKeys.Remove((Diagnostics[i].Code, Diagnostics[i].SourcePath!));
        }

        // Truncation happens before the keys are forgotten, but both run before any new diagnostic
        // is added, so the list and the once-set agree again on return.
        Diagnostics.RemoveRange(retainedCount, Diagnostics.Count - retainedCount);
        ForgetOnceKeys(removedKeys);
    }

    /// <summary>
    /// Collects floats that wrap no content while an enclosing table cell is laid out. Null outside
    /// cell layout.
    /// </summary>
    public List<AnchorPlacement>? FloatSink { get; set; }

    /// <summary>
    /// The document grid in force while laying out; null outside a grid.
    /// </summary>
    public DocGrid? ActiveGrid { get; set; }

    /// <summary>
    /// The grid a paragraph snaps to: <see cref="ActiveGrid"/> unless we are inside a table cell
    /// and AdjustLineHeightInTable is off, in which case no grid applies.
    /// </summary>
    public DocGrid? LineGrid
    {
        get
        {
            // The grid applies outside cells, and inside cells only when the compatibility flag
            // allows line-height adjustment; at depth zero the flag is not consulted.
            if (CellContentDepth <= 0 || Compatibility.AdjustLineHeightInTable)
            {
                return ActiveGrid;
            }

            return null;
        }
    }

    /// <summary>
    /// Vertical reference frames of an enclosing framed paragraph, for floats it anchors: the page
    /// content top and the page-document top. Null for floats in unframed text, which anchor in the
    /// current vertical frame.
    /// </summary>
    public FrameVerticalAnchor? FrameAnchor { get; set; }

    /// <summary>
    /// The running-story context of a float wrapping no content, set around each story layout.
    /// Null outside story layout.
    /// </summary>
    public StoryFloatFrame? StoryFloatFrame { get; set; }

    /// <summary>
    /// The page geometry of the cell whose content is being laid out, for floats a cell paragraph
    /// collects.
    /// </summary>
    public PageSetup? CellFloatPage { get; set; }

    /// <summary>
    /// The cell's frame vertical anchors, collected with <see cref="CellFloatPage"/>.
    /// </summary>
    public CellContainerFrames? CellFloatFrames { get; set; }

    /// <summary>
    /// A scratch context for speculative (discarded) layout. Shares the immutable layout inputs and
    /// the purely-functional caches (the font-metrics cache is keyed by typeface and size, so it
    /// cannot go stale within a layout pass) but records diagnostics and float placements into fresh
    /// sinks, so the discarded layout cannot leak either side effect into the real pass: rejected
    /// attempts can no longer append phantom diagnostics, and floats collected inside a cell that
    /// never lands are never committed.
    /// </summary>
    public LayoutContext CreateScratch() => new(_metricsCache, _tableColumnContentCache, _inlineTextBoxFitHeightCache)
    {
        Fonts = Fonts,
        Document = Document,
        Diagnostics = [],
        CellFloatPage = CellFloatPage,
        CellFloatFrames = CellFloatFrames,
    };

    /// <summary>
    /// The per-cell column content of <paramref name="table"/>: from the shared cache, else computed
    /// right there and stored.
    /// </summary>
    public RawColumnContent TableColumnContent(TableModel table, Func<TableModel, RawColumnContent> compute)
    {
        if (_tableColumnContentCache.TryGetValue(table, out var columnContent))
        {
            return columnContent;
        }

        // The compute delegate runs outside any lookup-and-store guard; if it throws, nothing is
        // stored and the next call computes again. Keys compare by reference, so two equal but
        // distinct table models each get their own entry.
        var fresh = compute(table);
        _tableColumnContentCache[table] = fresh;
        return fresh;
    }

    /// <summary>
    /// The fitted height of <paramref name="textBox"/> content: from the shared cache, else
    /// computed right there and stored.
    /// </summary>
    public double InlineTextBoxFitHeight(
        InlineTextBoxModel textBox,
        Func<InlineTextBoxModel, double> compute)
    {
        if (_inlineTextBoxFitHeightCache.TryGetValue(textBox, out var height))
        {
            return height;
        }

        // As with table content, a throwing compute leaves no entry, and entries are matched by
        // box instance rather than by value.
        var fresh = compute(textBox);
        _inlineTextBoxFitHeightCache[textBox] = fresh;
        return fresh;
    }

    /// <summary>Cache entries, for the measurement-count tests.</summary>
    internal int TableColumnContentMeasureCount => _tableColumnContentCache.Count;

    /// <summary>How often the dependency chain's top was resolved.</summary>
    internal int BodyTopResolveCount { get; private set; }

    /// <summary>Counts one dependency-chain top resolution (see <see cref="BodyTopResolveCount"/>).</summary>
    internal void NoteBodyTopResolve() => BodyTopResolveCount++;

    /// <summary>Nesting depth of table cells being laid out; positive while inside any table cell.</summary>
    public int CellContentDepth { get; private set; }

    /// <summary>
    /// Each push must be matched by disposing the returned scope, usually through a using block;
    /// the scope only decrements, so an undisposed scope leaves the depth too high and keeps
    /// LineGrid gated by the table flag.
    /// </summary>
    public CellContentScope PushCellContent()
    {
        CellContentDepth++;
        return new CellContentScope(this);
    }

    /// <summary>
    /// An open <c>cellContent</c> region. Restores the prior depth on dispose.
    /// </summary>
    public readonly struct CellContentScope(LayoutContext context) : IDisposable
    {
        public void Dispose() => context.CellContentDepth--;
    }

    /// <summary>
    /// Sets <see cref="FloatSink"/> to <paramref name="sink"/> while a table cell is laid out.
    /// </summary>
    public FloatSinkScope PushFloatSink(List<AnchorPlacement> sink)
    {
        // The previous sink is captured by value in the scope, so nested cells restore their
        // enclosing cell's sink in reverse order; disposing out of order would restore the wrong
        // sink.
        var previous = FloatSink;
        FloatSink = sink;
        return new FloatSinkScope(this, previous);
    }

    /// <summary>
    /// An open float-sink region. Restores the prior sink on dispose.
    /// </summary>
    public readonly struct FloatSinkScope(LayoutContext context, List<AnchorPlacement>? previous) : IDisposable
    {
        public void Dispose() => context.FloatSink = previous;
    }

    /// <summary>
    /// Sets <see cref="ActiveGrid"/> for a block region.
    /// </summary>
    public GridScope PushGrid(DocGrid? grid)
    {
        // A null grid is a valid push and means no grid applies inside the region, shadowing any
        // outer grid until disposal.
        var previous = ActiveGrid;
        ActiveGrid = grid;
        return new GridScope(this, previous);
    }

    /// <summary>
    /// An open grid region. Restores the prior grid on dispose.
    /// </summary>
    public readonly struct GridScope(LayoutContext context, DocGrid? previous) : IDisposable
    {
        public void Dispose() => context.ActiveGrid = previous;
    }

    /// <summary>
    /// Sets <see cref="FrameAnchor"/> for a framed paragraph's region.
    /// </summary>
    public FrameAnchorScope PushFrameAnchor(FrameVerticalAnchor? anchor)
    {
        var previous = FrameAnchor;
        FrameAnchor = anchor;
        return new FrameAnchorScope(this, previous);
    }

    /// <summary>
    /// An open frame-anchor region. Restores the prior anchor on dispose.
    /// </summary>
    public readonly struct FrameAnchorScope(LayoutContext context, FrameVerticalAnchor? previous) : IDisposable
    {
        public void Dispose() => context.FrameAnchor = previous;
    }

    /// <summary>
    /// Sets <see cref="StoryFloatFrame"/> for one running story's layout.
    /// </summary>
    public StoryFloatFrameScope PushStoryFloatFrame(StoryFloatFrame? frame)
    {
        var previous = StoryFloatFrame;
        StoryFloatFrame = frame;
        return new StoryFloatFrameScope(this, previous);
    }

    /// <summary>
    /// An open running-story-frame region. Restores the prior frame on dispose.
    /// </summary>
    public readonly struct StoryFloatFrameScope(LayoutContext context, StoryFloatFrame? previous) : IDisposable
    {
        public void Dispose() => context.StoryFloatFrame = previous;
    }

    /// <summary>
    /// Sets <see cref="CellFloatPage"/> for a table cell's content.
    /// </summary>
    public CellFloatPageScope PushCellFloatPage(PageSetup? page)
    {
        var previous = CellFloatPage;
        CellFloatPage = page;
        return new CellFloatPageScope(this, previous);
    }

    /// <summary>
    /// An open cell-float-page region. Restores the prior page on dispose.
    /// </summary>
    public readonly struct CellFloatPageScope(LayoutContext context, PageSetup? previous) : IDisposable
    {
        public void Dispose() => context.CellFloatPage = previous;
    }

    /// <summary>
    /// Sets <see cref="CellFloatFrames"/> for one cell container's layout.
    /// </summary>
    public CellFloatFramesScope PushCellFloatFrames(CellContainerFrames? frames)
    {
        var previous = CellFloatFrames;
        CellFloatFrames = frames;
        return new CellFloatFramesScope(this, previous);
    }

    /// <summary>
    /// An open cell-float-frames region. Restores the prior frames on dispose.
    /// </summary>
    public readonly struct CellFloatFramesScope(LayoutContext context, CellContainerFrames? previous) : IDisposable
    {
        public void Dispose() => context.CellFloatFrames = previous;
    }

    /// <summary>
    /// Font metrics for <paramref name="typeface"/> at <paramref name="sizePoints"/>, computed once per
    /// distinct (typeface, size) and reused afterwards.
    /// </summary>
    public FontMetrics MetricsFor(SkiaSharp.SKTypeface typeface, double sizePoints)
    {
        // Size is part of the key as a double, so 10.5 and 10.50001 points are cached separately;
        // the typeface is matched by the tuple's default equality.
        var key = (typeface, sizePoints);
        if (_metricsCache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        // Only the ascent, descent and leading are kept; every later call with the same key
        // returns this one computed value.
        var vertical = Fonts.Metrics.GetVerticalMetrics(typeface, sizePoints);
        var metrics = new FontMetrics(vertical.AscentPoints, vertical.DescentPoints, vertical.LeadingPoints);
        _metricsCache[key] = metrics;
        return metrics;
    }

    /// <summary>
    /// The total advance width of <paramref name="text"/> under <paramref name="style"/>, in the
    /// run's font resolved through the font environment. An odd <paramref name="level"/> shapes
    /// the text right to left.
    /// </summary>
    public double MeasureText(string text, RunProperties style, byte level = 0)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(style);

        // An empty string returns zero before any font is resolved, so measuring empty text never
        // touches the font environment.
        return text.Length == 0
            ? 0
            : MeasureText(text, style, Fonts.Resolve(style.FontFamily, style.Bold, style.Italic), level);
    }

    /// <summary>
    /// The total advance width of <paramref name="text"/> under <paramref name="style"/> in
    /// <paramref name="font"/>, with character scaling and spacing applied. Text that needs
    /// kerning, ligatures, complex-script or right-to-left handling is shaped; other text is
    /// measured from plain advances.
    /// </summary>
    public double MeasureText(
        string text, RunProperties style, ResolvedFont font, byte level = 0)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentNullException.ThrowIfNull(style);
        ArgumentNullException.ThrowIfNull(font);

        if (text.Length == 0)
        {
            return 0;
        }

        var characterScale = CharacterScaling.EffectiveScale(font.Typeface, style.CharacterScale);
        var requiresShaping = ComplexScript.RequiresShaping(text);
        // Only the lowest bit of the bidi level matters: level 1 or 3 runs right to left, levels 0
        // and 2 left to right.
        var rightToLeft = (level & 1) != 0;
        if (style.KerningEnabled || style.LigaturesEnabled || requiresShaping || rightToLeft)
        {
            // An explicit right-to-left level overrides the direction detected from the text;
            // detection is used only when shaping is needed for complex script.
            var direction = rightToLeft
                ? TextDirection.RightToLeft
                : requiresShaping ? ComplexScript.DirectionOf(text) : TextDirection.LeftToRight;
            var shaped = Fonts.Shaper.Shape(
                text, font.Typeface, style.FontSize, direction, style.KerningEnabled, style.Ligatures);
            // Character scaling multiplies the shaped width before spacing is added, so spacing
            // stays unscaled. For example, a 40-point shaped width at 90 percent scale gives 36
            // points before per-cluster spacing is composed.
            return AdvanceComposer.ComposeWidth(
                shaped.WidthPoints * characterScale,
                style.CharacterSpacing,
                SkiaTextMetrics.CountClusters(shaped.Glyphs));
        }

        var width = Fonts.Metrics.MeasureAdvanceWidth(font.Typeface, style.FontSize, text, out var clusterCount);
        // Text with no clusters reports zero even if the raw advance is nonzero, so character
        // spacing is never applied to an empty cluster count.
        return clusterCount == 0
            ? 0
            : AdvanceComposer.ComposeWidth(width * characterScale, style.CharacterSpacing, clusterCount);
    }
}
