using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using ParagraphProperties = Lornetec.Docx.Layout.Model.ParagraphProperties;
using RunProperties = Lornetec.Docx.Layout.Model.RunProperties;

namespace Lornetec.Docx.Layout.Parsing;

// Cascading style + document-default resolution. Each concern (style table, docDefaults, table-style
// cascade) has its own type; this composes them into one per-paragraph / per-run resolution path.
internal sealed class StyleResolver
{
    private readonly StyleTable _table;
    private readonly DocumentDefaults _defaults;
    private readonly TableStyleCascade _tableCascade;

    // Memo of paragraph-style styleId → the pPr layers of the style and its basedOn ancestors. Filled lazily,
    // so every paragraph sharing a styleId reuses one resolution.
    private readonly Dictionary<string, IReadOnlyList<OpenXmlElement>> _styleLayerMemo =
        new(StringComparer.Ordinal);

    internal const string AppDefaultRunFontFamily = "Times New Roman";

    public StyleResolver(
        Styles? styleDefinitions,
        ThemeFonts theme,
        ThemeColors? themeColors = null,
        bool openTypeFeatures = true)
    {
        Theme = theme;
        ThemeColors = themeColors ?? ThemeColors.OfficeDefault;
        OpenTypeFeatures = openTypeFeatures;
        _defaults = DocumentDefaults.Read(styleDefinitions?.DocDefaults, theme, ThemeColors, openTypeFeatures);
        _table = new StyleTable(styleDefinitions);
        _tableCascade = new TableStyleCascade(_table, theme, ThemeColors, openTypeFeatures);
    }

    public bool DocumentDefaultRunFontIsAppDefaultSeed => _defaults.RunFontIsAppDefaultSeed;

    public ThemeFonts Theme { get; }

    // The document theme's colour scheme, used to resolve scheme colour references in run properties.
    public ThemeColors ThemeColors { get; }

    public bool OpenTypeFeatures { get; }

    public ParagraphPropertiesDelta DocumentDefaultParagraph => _defaults.Paragraph;

    public RunPropertiesDelta DocumentDefaultRun => _defaults.Run;

    // The docDefaults run delta alone (no per-run overlay), built.
    public RunProperties DefaultRun => DocumentDefaultRun.Build();

    // Resolves the paragraph cascade for a paragraph that names no style and has no table-style, numbering or
    // clear overlay. The run is the docDefaults run with the style-chain run overlaid; the returned paragraph
    // carries the resolved paragraph-style id (the document default style, if any).
    public (ParagraphProperties Paragraph, RunProperties Run) ResolveDefaultParagraph()
    {
        // The paragraph delta already starts from the docDefaults paragraph, but the run delta
        // from ResolveParagraph holds only the style chain, so the docDefaults run is cloned and
        // the chain run overlaid on it here.
        var (paragraph, runDelta, styleId) = ResolveParagraph(null);
        var runCfg = DocumentDefaultRun.Clone();
        runCfg.Overlay(runDelta);

        // Build does not carry the style id, so it is set after building; when no default
        // paragraph style exists this stays null.
        var paragraphCfg = paragraph.Build() with { StyleId = styleId };
        return (paragraphCfg, runCfg.Build());
    }

    // Paragraph layers, starting from the document default paragraph delta:
    //   1. the table-style paragraph/run deltas, when supplied,
    //   2. the paragraph's style chain (`styleId`, or the document default paragraph style when null),
    //   3. the numbering level, when supplied and the style chain did not apply it.
    // The paragraph's own direct properties are overlaid last by the caller.
    public (ParagraphPropertiesDelta Paragraph, RunPropertiesDelta Run, string StyleId) ResolveParagraph(
        string? styleId,
        ParagraphPropertiesDelta? tableStyleParagraph = null,
        RunPropertiesDelta? tableStyleRun = null,
        ParagraphPropertiesDelta? numberingLevel = null,
        ParagraphPropertiesDelta? numberingClearReset = null)
    {
        // Cloned so that overlays never change the shared docDefaults delta used by every other
        // paragraph.
        var paragraph = DocumentDefaultParagraph.Clone();
        if (tableStyleParagraph is not null)
            paragraph.Overlay(tableStyleParagraph);
        // Starts empty rather than from the docDefaults run; callers overlay this onto
        // DocumentDefaultRun themselves.
        var run = new RunPropertiesDelta();
        if (tableStyleRun is not null)
            run.Overlay(tableStyleRun);

        var resolvedStyleId = styleId ?? _table.DefaultParagraphStyleId;

        // A numbering clear/reset delta is applied at the first style of the paragraph's basedOn chain that
        // declares a numbering id; when no style in the chain declares one, there is no clear.
        var clearStyleId = numberingClearReset is not null
            ? FindNumberingClassReachingSpacingClear(resolvedStyleId)
            : null;
        // The clear delta is carried with the style id it belongs to, so the chain walk overlays
        // it only at that one style.
        var clearSlot = clearStyleId is not null
            ? (clearStyleId, numberingClearReset!)
            : ((string, ParagraphPropertiesDelta)?)null;
        // A fresh visited set per call keeps basedOn loops from recursing without end.
        var applied = TryApplyParagraphStyleChain(resolvedStyleId, paragraph, run, numberingLevel, clearSlot, []);

        // When no paragraph style applied, the numbering level is layered last.
        if (numberingLevel is not null && !applied)
        {
            paragraph.Overlay(numberingLevel);
        }

        return (paragraph, run, resolvedStyleId);
    }

    // The paragraph style's own layer set — its pPr plus every ancestor's pPr, most-derived first — cached per
    // styleId. A chain with no pPr memoises as an empty list.
    public IReadOnlyList<OpenXmlElement> ParagraphStyleLayers(string? styleId)
    {
        if (styleId is null) return [];
        // Memo hits return the same list instance; an unknown or kind-mismatched styleId is
        // memoised as empty too.
        if (_styleLayerMemo.TryGetValue(styleId, out var cached)) return cached;

        var layers = new List<OpenXmlElement>();
        var seenStyleIds = new HashSet<string>(StringComparer.Ordinal);
        var currentStyleId = styleId;
        // Stops on a basedOn loop, on a missing or non-paragraph ancestor, or at the root.
        while (currentStyleId is not null && seenStyleIds.Add(currentStyleId))
        {
            var style = _table.Find(currentStyleId, StyleKind.Paragraph);
            if (style is null) break;

            if (style.StyleParagraphProperties is { } paragraphProperties)
                layers.Add(paragraphProperties);

            currentStyleId = style.BasedOn?.Val?.Value;
        }
        // A copied array is stored so later changes to the working list cannot leak into the memo.
        IReadOnlyList<OpenXmlElement> memoized = layers.Count == 0 ? [] : layers.ToArray();
        _styleLayerMemo[styleId] = memoized;
        return memoized;
    }

    // ---- Character style chain ----
    // basedOn ancestors + their rPr, deepest ancestor first; the run's own direct formatting is the caller's
    // highest layer.
    public RunPropertiesDelta ResolveCharacterStyle(string? styleId)
    {
        var delta = new RunPropertiesDelta();
        ResolveCharacterStyleInto(styleId, delta, []);
        return delta;
    }

    public bool IsHyperlinkCharacterStyle(string? styleId) => _table.IsHyperlinkCharacterStyle(styleId);

    // The run used for line numbers: the document-default run, the default paragraph's style-chain run, then
    // the `LineNumber` character style when the style table declares one.
    public RunProperties ResolveLineNumberRun()
    {
        var merged = DocumentDefaultRun.Clone();
        // Only the run of the default paragraph's style chain is used; its paragraph delta and
        // style id are dropped.
        var (_, chainRun, _) = ResolveParagraph(null);
        merged.Overlay(chainRun);
        if (_table.FindLineNumberCharacterStyleId() is { } styleId)
            merged.Overlay(ResolveCharacterStyle(styleId));
        return merged.Build();
    }

    // ---- Table styles ----
    public TableStyleDefinition? ResolveTableStyle(string? styleId) => _tableCascade.Resolve(styleId);

    public bool HasDefaultTableStyle => _table.HasDefaultTableStyle;

    // Applies a paragraph style chain recursively: the DEEPEST ancestor first, the derived style last. At each
    // style the numbering slot, the clear slot (when it names this style), the style's pPr and its rPr are
    // overlaid in that order. Returns false when the styleId names no (unvisited) paragraph style.
    private bool TryApplyParagraphStyleChain(string? styleId, ParagraphPropertiesDelta paragraph,
                                             RunPropertiesDelta run, ParagraphPropertiesDelta? numberingSlot,
                                             (string StyleId, ParagraphPropertiesDelta Pr)? clearSlot,
                                             HashSet<string> seen)
    {
        if (styleId is null) return false;
        var style = _table.Find(styleId, StyleKind.Paragraph);
        // Returns false on a repeated id as well as an unknown one, so a basedOn cycle ends the
        // recursion.
        if (style is null || !seen.Add(styleId)) return false;

        // Ancestors go first so each derived style overlays and wins over what it inherits; the
        // return value is ignored because an unresolvable parent leaves only this style applied.
        TryApplyParagraphStyleChain(style.BasedOn?.Val?.Value, paragraph, run, numberingSlot, clearSlot, seen);
        // The numbering slot is overlaid below every style's pPr, so a style that sets the same
        // property overrides numbering at every level.
        if (numberingSlot is not null) paragraph.Overlay(numberingSlot);
        if (clearSlot is { } clear && string.Equals(clear.StyleId, styleId, StringComparison.Ordinal))
            paragraph.Overlay(clear.Pr);
        paragraph.Overlay(ParagraphPropertiesDelta.Read(style.StyleParagraphProperties));
        run.Overlay(RunPropertiesDelta.Read(style.StyleRunProperties, Theme, ThemeColors, OpenTypeFeatures));
        return true;
    }

    // Walks the paragraph style's basedOn chain for the FIRST style whose pPr declares a numbering id and
    // returns its id; null when none does. basedOn loops are guarded by the visited set.
    private string? FindNumberingClassReachingSpacingClear(string? styleId)
    {
        string? current = styleId;
        var visited = new HashSet<string>(StringComparer.Ordinal);
        while (current is not null && visited.Add(current))
        {
            var style = _table.Find(current, StyleKind.Paragraph);
            // A missing or non-paragraph link ends the search with no clear, even if a further
            // ancestor would declare a numbering id.
            if (style is null) return null;
            if (ParagraphPropertiesDelta.Read(style.StyleParagraphProperties).NumberingId is not null)
                return current;
            current = style.BasedOn?.Val?.Value;
        }
        return null;
    }

    private void ResolveCharacterStyleInto(string? styleId, RunPropertiesDelta delta,
                                           HashSet<string> seen)
    {
        if (styleId is null) return;
        var style = _table.Find(styleId, StyleKind.Character);
        // A paragraph style named as a run style is rejected by Find, giving no character
        // formatting.
        if (style is null || !seen.Add(styleId)) return;

        ResolveCharacterStyleInto(style.BasedOn?.Val?.Value, delta, seen);
        delta.Overlay(RunPropertiesDelta.Read(style.StyleRunProperties, Theme, ThemeColors, OpenTypeFeatures));
    }
}
