/*
 * Turns a Word paragraph-properties element into a partial set of paragraph settings, where a null
 * field means "not given at this level" so that several such sets can be stacked. Read maps the
 * OOXML children to points and model enums. FromNumberingLevel builds the same kind of set from a
 * numbering level's indents, spacing and tabs. Overlay copies a later set's given fields over an
 * earlier one, merging borders per side and adding or removing tab stops by twip key, while Clone
 * lets a caller overlay without touching a shared set. Build belongs after the last overlay,
 * because it fills every still-null field from ParagraphProperties.Default.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Units;
using ParagraphBorders = Lornetec.Docx.Layout.Model.ParagraphBorders;
using ParagraphProperties = Lornetec.Docx.Layout.Model.ParagraphProperties;
using TabStop = Lornetec.Docx.Layout.Model.TabStop;
using TextAlignment = Lornetec.Docx.Layout.Model.TextAlignment;
using VerticalTextAlignment = Lornetec.Docx.Layout.Model.VerticalTextAlignment;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Paragraph properties in which every field may be left unset (null); overlay copies only the
/// set fields onto the base. This delta model is used for property inheritance: direct paragraph
/// settings are one delta, and each style in the basedOn chain is another delta applied in ancestry order.
/// Tab stops keep explicit definitions and explicit clears apart.
/// </summary>
internal sealed class ParagraphPropertiesDelta
{
    /// <summary>
    /// Every nullable field here uses null to mean "unspecified", and both Overlay and Build depend
    /// on that; a set false or 0 is a real value that overrides an ancestor.
    /// </summary>
    public TextAlignment? Alignment;
    /// <summary>
    /// Points, produced in Read by the signed conversion, so negative spacing survives.
    /// </summary>
    public double? SpacingBefore, SpacingAfter;
    public bool? BeforeAutospacing, AfterAutospacing;
    /// <summary>
    /// Holds either a multiple of a single line (Auto) or a point value (AtLeast or Exact);
    /// MapLineSpacing decides which.
    /// </summary>
    public LineSpacing? LineSpacing;
    /// <summary>
    /// FirstLineIndent is negative for a hanging indent and positive for a first-line indent.
    /// </summary>
    public double? StartIndent, EndIndent, FirstLineIndent;
    public bool? ContextualSpacing, PageBreakBefore, KeepWithNext, KeepLinesTogether, WidowControl;
    public bool? SuppressHyphenation, SuppressLineNumbers, SnapToGrid, OverflowPunctuation;
    public bool? AutoSpaceEastAsianLatin, AutoSpaceEastAsianDigits, Bidi;
    public VerticalTextAlignment? VerticalTextAlignment;
    /// <summary>
    /// Overlay replaces the whole frame object; frame fields are not merged one by one.
    /// </summary>
    public TextFrameProperties? TextFrame;
    /// <summary>
    /// Null means no fill. Only the ShadingSpecified flag tells a cleared fill apart from shading
    /// that was never given.
    /// </summary>
    public string? ShadingFillHex;
    /// <summary>True when pPr/shd specified paragraph shading, including just clearing an ancestor.</summary>
    public bool ShadingSpecified;
    /// <summary>
    /// A null side inside Borders means that side was not given, so MergeBorders lets an ancestor's
    /// side show through.
    /// </summary>
    public ParagraphBorders? Borders;
    /// <summary>Direct tab definitions only; null when no w:tabs exists.</summary>
    public Dictionary<int, TabStop>? TabStopsByTwip;
    /// <summary>Direct tabs cleared with w:val="clear"; distinct from inherited/default tabs.</summary>
    public HashSet<int>? TabClearsByTwip;

    /// <summary>
    /// A numId of 0 is stored like any other value, so a later delta can override an inherited
    /// numId with 0 and EffectiveNumbering then yields null, switching numbering off.
    /// </summary>
    public int? NumberingId, NumberingLevel;

    /// <summary>
    /// Numbering only counts for a known, nonzero numId; a missing ilvl is taken as level 0.
    /// </summary>
    public NumberingReference? EffectiveNumbering =>
        NumberingId is { } id && id != 0
            ? new NumberingReference(id, NumberingLevel ?? 0)
            : null;

    /// <summary>
    /// The tab dictionary and clear set are copied, so overlaying onto the clone leaves this
    /// instance's tab collections unchanged. LineSpacing, TextFrame and Borders stay shared, but
    /// Overlay and MergeBorders only replace those references and never mutate them.
    /// </summary>
    public ParagraphPropertiesDelta Clone() => new()
    {
        Alignment = Alignment, SpacingBefore = SpacingBefore, SpacingAfter = SpacingAfter,
        BeforeAutospacing = BeforeAutospacing, AfterAutospacing = AfterAutospacing, LineSpacing = LineSpacing,
        StartIndent = StartIndent, EndIndent = EndIndent, FirstLineIndent = FirstLineIndent,
        ContextualSpacing = ContextualSpacing, PageBreakBefore = PageBreakBefore, KeepWithNext = KeepWithNext,
        KeepLinesTogether = KeepLinesTogether, WidowControl = WidowControl, SuppressHyphenation = SuppressHyphenation,
        SuppressLineNumbers = SuppressLineNumbers, SnapToGrid = SnapToGrid, OverflowPunctuation = OverflowPunctuation,
        AutoSpaceEastAsianLatin = AutoSpaceEastAsianLatin, AutoSpaceEastAsianDigits = AutoSpaceEastAsianDigits, Bidi = Bidi, VerticalTextAlignment = VerticalTextAlignment,
        TextFrame = TextFrame,
        ShadingFillHex = ShadingFillHex, ShadingSpecified = ShadingSpecified, Borders = Borders,
        TabStopsByTwip = TabStopsByTwip is null ? null : new Dictionary<int, TabStop>(TabStopsByTwip),
        TabClearsByTwip = TabClearsByTwip is null ? null : new HashSet<int>(TabClearsByTwip),
        NumberingId = NumberingId, NumberingLevel = NumberingLevel
    };

    /// <summary>Applies every set field of <paramref name="other"/> over this delta. Borders merge
    /// per side; explicit tab definitions are added and explicit clears remove inherited stops.</summary>
    public void Overlay(ParagraphPropertiesDelta other)
    {
        // The other delta wins only where it is set: base SpacingAfter 12 with other 6 gives 6,
        // while other null keeps 12. The receiver therefore holds the less specific level and
        // other the more specific one.
        Alignment = other.Alignment ?? Alignment;
        SpacingBefore = other.SpacingBefore ?? SpacingBefore;
        SpacingAfter = other.SpacingAfter ?? SpacingAfter;
        BeforeAutospacing = other.BeforeAutospacing ?? BeforeAutospacing;
        AfterAutospacing = other.AfterAutospacing ?? AfterAutospacing;
        LineSpacing = other.LineSpacing ?? LineSpacing;
        StartIndent = other.StartIndent ?? StartIndent;
        EndIndent = other.EndIndent ?? EndIndent;
        FirstLineIndent = other.FirstLineIndent ?? FirstLineIndent;
        ContextualSpacing = other.ContextualSpacing ?? ContextualSpacing;
        PageBreakBefore = other.PageBreakBefore ?? PageBreakBefore;
        KeepWithNext = other.KeepWithNext ?? KeepWithNext;
        KeepLinesTogether = other.KeepLinesTogether ?? KeepLinesTogether;
        WidowControl = other.WidowControl ?? WidowControl;
        SuppressHyphenation = other.SuppressHyphenation ?? SuppressHyphenation;
        SuppressLineNumbers = other.SuppressLineNumbers ?? SuppressLineNumbers;
        SnapToGrid = other.SnapToGrid ?? SnapToGrid;
        OverflowPunctuation = other.OverflowPunctuation ?? OverflowPunctuation;
        AutoSpaceEastAsianLatin = other.AutoSpaceEastAsianLatin ?? AutoSpaceEastAsianLatin;
        AutoSpaceEastAsianDigits = other.AutoSpaceEastAsianDigits ?? AutoSpaceEastAsianDigits;
        Bidi = other.Bidi ?? Bidi;
        VerticalTextAlignment = other.VerticalTextAlignment ?? VerticalTextAlignment;
        TextFrame = other.TextFrame ?? TextFrame;
        // Shading cannot use the ?? pattern like the fields above, because a null fill from a
        // specified w:shd must still replace an inherited fill.
        if (other.ShadingSpecified)
        {
            // including a clearing shading (fill null): the value is specified and wins
            ShadingFillHex = other.ShadingFillHex;
            ShadingSpecified = true;
        }
        // A border whose style is None is a non-null ParagraphBorder, so it replaces an ancestor's
        // side. For example, base Top single and Bottom double, merged with other Bottom None,
        // gives Top single and Bottom None.
        Borders = MergeBorders(Borders, other.Borders);
        // Once either tab collection is present in other, this delta's dictionary becomes
        // non-null, even if it ends up empty. A delta with no stops overlaid by a clear at 720
        // therefore makes Build return an empty array instead of
        // ParagraphProperties.Default.TabStops.
        if (other.TabStopsByTwip is not null || other.TabClearsByTwip is not null)
        {
            // explicit clear values remove inherited tabs,
            // explicit tab definitions replace inherited ones at the same position.
            TabStopsByTwip ??= new Dictionary<int, TabStop>();
            if (other.TabStopsByTwip is { } otherStops)
            {
                // Definitions are applied before clears, so if one w:tabs both defines and clears
                // the same position, the clear wins.
                foreach (var (twips, stop) in otherStops) TabStopsByTwip[twips] = stop;
            }
            if (other.TabClearsByTwip is { } clears)
            {
                // The clears are consumed here and not copied into this delta's TabClearsByTwip.
                // They remove only stops gathered so far and do not affect stops from deltas
                // overlaid later.
                foreach (var twips in clears) TabStopsByTwip.Remove(twips);
            }
        }
        // Id and level overlay separately: base (3, ilvl 0) overlaid with a delta giving only ilvl
        // 2 gives (3, 2).
        NumberingId = other.NumberingId ?? NumberingId;
        NumberingLevel = other.NumberingLevel ?? NumberingLevel;
    }

    /// <summary>
    /// Each field still unset after all overlays takes its value from ParagraphProperties.Default.
    /// ShadingSpecified is not carried over, so a cleared fill and an unspecified one both end as
    /// Default.ShadingFillHex.
    /// </summary>
    public ParagraphProperties Build() => new()
    {
        Alignment = Alignment ?? ParagraphProperties.Default.Alignment,
        SpacingBefore = SpacingBefore ?? ParagraphProperties.Default.SpacingBefore,
        SpacingAfter = SpacingAfter ?? ParagraphProperties.Default.SpacingAfter,
        BeforeAutospacing = BeforeAutospacing ?? ParagraphProperties.Default.BeforeAutospacing,
        AfterAutospacing = AfterAutospacing ?? ParagraphProperties.Default.AfterAutospacing,
        LineSpacing = LineSpacing ?? ParagraphProperties.Default.LineSpacing,
        StartIndent = StartIndent ?? ParagraphProperties.Default.StartIndent,
        EndIndent = EndIndent ?? ParagraphProperties.Default.EndIndent,
        FirstLineIndent = FirstLineIndent ?? ParagraphProperties.Default.FirstLineIndent,
        ContextualSpacing = ContextualSpacing ?? ParagraphProperties.Default.ContextualSpacing,
        PageBreakBefore = PageBreakBefore ?? ParagraphProperties.Default.PageBreakBefore,
        KeepWithNext = KeepWithNext ?? ParagraphProperties.Default.KeepWithNext,
        KeepLinesTogether = KeepLinesTogether ?? ParagraphProperties.Default.KeepLinesTogether,
        WidowControl = WidowControl ?? ParagraphProperties.Default.WidowControl,
        SuppressHyphenation = SuppressHyphenation ?? ParagraphProperties.Default.SuppressHyphenation,
        SuppressLineNumbers = SuppressLineNumbers ?? ParagraphProperties.Default.SuppressLineNumbers,
        SnapToGrid = SnapToGrid ?? ParagraphProperties.Default.SnapToGrid,
        OverflowPunctuation = OverflowPunctuation ?? ParagraphProperties.Default.OverflowPunctuation,
        AutoSpaceEastAsianLatin = AutoSpaceEastAsianLatin ?? ParagraphProperties.Default.AutoSpaceEastAsianLatin,
        AutoSpaceEastAsianDigits = AutoSpaceEastAsianDigits ?? ParagraphProperties.Default.AutoSpaceEastAsianDigits,
        Bidi = Bidi ?? ParagraphProperties.Default.Bidi,
        VerticalTextAlignment = VerticalTextAlignment ?? ParagraphProperties.Default.VerticalTextAlignment,
        TextFrame = TextFrame ?? ParagraphProperties.Default.TextFrame,
        ShadingFillHex = ShadingFillHex ?? ParagraphProperties.Default.ShadingFillHex,
        Borders = Borders ?? ParagraphProperties.Default.Borders,
        // no explicit stops at any style depth -> default tabs; otherwise stops sorted by position
        TabStops = TabStopsByTwip is { } stops
            ? stops.Values.OrderBy(tab => tab.Position).ToArray()
            : ParagraphProperties.Default.TabStops,
        Numbering = EffectiveNumbering
    };

    /// <summary>
    /// Tab keys are rounded from points to twips so they line up with the keys ReadTabs produces. A
    /// level stop at 36 pt becomes key 720, which a paragraph's clear at 720 can then remove.
    /// ToDictionary throws ArgumentException if two of the level's stops round to the same twip.
    /// </summary>
    public static ParagraphPropertiesDelta FromNumberingLevel(NumberingLevel level) => new()
    {
        StartIndent = level.StartIndent,
        EndIndent = level.EndIndent,
        FirstLineIndent = level.FirstLineIndent,
        SpacingBefore = level.SpacingBefore,
        SpacingAfter = level.SpacingAfter,
        LineSpacing = level.LineSpacing,
        // the level's tab stops, keyed by their position in twips
        TabStopsByTwip = level.TabStops.Count == 0
            ? null
            : level.TabStops.ToDictionary(
                stop => (int)Math.Round(UnitConversions.PointsToTwips(stop.Position)),
                stop => stop)
    };

    /// <summary>One direct paragraph delta: OOXML fields that are explicitly specified.</summary>
    public static ParagraphPropertiesDelta Read(OpenXmlElement? properties)
    {
        // With no pPr the result has every field unset, so overlaying it changes nothing.
        ParagraphPropertiesDelta result = new();
        if (properties is null) return result;

        // Alignment is set only when w:jc carries a value; an unrecognized token still sets it, to
        // Start.
        var justification = OoxmlToken.RawText(properties.GetFirstChild<Justification>()?.Val);
        if (justification is not null) result.Alignment = MapAlignment(justification);

        var spacing = properties.GetFirstChild<SpacingBetweenLines>();
        if (spacing is not null)
        {
            // Before and after are set only when their attribute parses, so a w:spacing holding
            // only w:line leaves them unset. The three assignments below may store null from their
            // helpers, which also leaves those fields unset.
            var before = OoxmlMeasure.SignedTwipsOrUniversalToPoints(spacing.Before?.Value);
            if (before is { } before0) result.SpacingBefore = before0;
            var after = OoxmlMeasure.SignedTwipsOrUniversalToPoints(spacing.After?.Value);
            if (after is { } after0) result.SpacingAfter = after0;
            result.BeforeAutospacing = OnOff(spacing.BeforeAutoSpacing);
            result.AfterAutospacing = OnOff(spacing.AfterAutoSpacing);
            result.LineSpacing = MapLineSpacing(spacing);
        }

        var indentation = properties.GetFirstChild<Indentation>();
        if (indentation is not null)
        {
            // The transitional left value is checked first, then the strict start value.
            var left = indentation.Left?.Value ?? indentation.Start?.Value;
            // Left and start, and right and end, feed the same model fields; an unparseable value
            // leaves the indent unset.
            var leftPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(left);
            if (leftPoints is { } left0) result.StartIndent = left0;
            var right = indentation.Right?.Value ?? indentation.End?.Value;
            var rightPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(right);
            if (rightPoints is { } right0) result.EndIndent = right0;
            // hanging is stored negative and wins over firstLine, which is stored positive.
            var hanging = OoxmlMeasure.SignedTwipsOrUniversalToPoints(indentation.Hanging?.Value);
            // When both hanging and firstLine are present, firstLine is ignored. A hanging of 0
            // stores -0, which compares equal to 0.
            if (hanging is { } hanging0) result.FirstLineIndent = -hanging0;
            else
            {
                var firstLine = OoxmlMeasure.SignedTwipsOrUniversalToPoints(indentation.FirstLine?.Value);
                if (firstLine is { } firstLine0) result.FirstLineIndent = firstLine0;
            }
        }

        // Each on/off element below sets its field only when the element exists; absence leaves
        // the value to be inherited.
        var contextualSpacing = properties.GetFirstChild<ContextualSpacing>();
        if (contextualSpacing is not null) result.ContextualSpacing = IsOn(contextualSpacing);

        var pageBreakBefore = properties.GetFirstChild<PageBreakBefore>();
        if (pageBreakBefore is not null) result.PageBreakBefore = IsOn(pageBreakBefore);

        var keepWithNext = properties.GetFirstChild<KeepNext>();
        if (keepWithNext is not null) result.KeepWithNext = IsOn(keepWithNext);

        var keepLinesTogether = properties.GetFirstChild<KeepLines>();
        if (keepLinesTogether is not null) result.KeepLinesTogether = IsOn(keepLinesTogether);

        var widowControl = properties.GetFirstChild<WidowControl>();
        if (widowControl is not null) result.WidowControl = IsOn(widowControl);

        var suppressAutoHyphens = properties.GetFirstChild<SuppressAutoHyphens>();
        if (suppressAutoHyphens is not null) result.SuppressHyphenation = IsOn(suppressAutoHyphens);

        var suppressLineNumbers = properties.GetFirstChild<SuppressLineNumbers>();
        if (suppressLineNumbers is not null) result.SuppressLineNumbers = IsOn(suppressLineNumbers);

        var snapToGrid = properties.GetFirstChild<SnapToGrid>();
        if (snapToGrid is not null) result.SnapToGrid = IsOn(snapToGrid);

        // An unrecognized token stores null even though the element is present, so an ancestor's
        // value still applies.
        var textAlignment = properties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.TextAlignment>()?.Val?.InnerText;
        if (textAlignment is not null)
        {
            result.VerticalTextAlignment = textAlignment switch
            {
                "auto" => Model.VerticalTextAlignment.Auto,
                "baseline" => Model.VerticalTextAlignment.Baseline,
                "top" => Model.VerticalTextAlignment.Top,
                "center" => Model.VerticalTextAlignment.Center,
                "bottom" => Model.VerticalTextAlignment.Bottom,
                _ => null
            };
        }

        var overflowPunctuation = properties.GetFirstChild<OverflowPunctuation>();
        if (overflowPunctuation is not null) result.OverflowPunctuation = IsOn(overflowPunctuation);

        var autoSpaceDE = properties.GetFirstChild<AutoSpaceDE>();
        if (autoSpaceDE is not null) result.AutoSpaceEastAsianLatin = IsOn(autoSpaceDE);

        var autoSpaceDN = properties.GetFirstChild<AutoSpaceDN>();
        if (autoSpaceDN is not null) result.AutoSpaceEastAsianDigits = IsOn(autoSpaceDN);

        var bidi = properties.GetFirstChild<BiDi>();
        if (bidi is not null) result.Bidi = IsOn(bidi);

        // Any w:framePr makes a frame. Unparseable alignments fall to the enum default and spacing
        // falls to 0, while offsets and sizes stay null. Lines is rounded, so "2.6" gives 3.
        var frameProperties = properties.GetFirstChild<FrameProperties>();
        if (frameProperties is not null)
        {
            result.TextFrame = new TextFrameProperties
            {
                XAlign = OoxmlPositionKeywords.MapXAlign(frameProperties.XAlign?.InnerText) ?? default,
                HAnchor = OoxmlPositionKeywords.MapAnchor(frameProperties.HorizontalPosition?.InnerText, TableAnchor.Text),
                XOffsetPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.X?.InnerText),
                YAlign = OoxmlPositionKeywords.MapYAlign(frameProperties.YAlign?.InnerText) ?? default,
                VAnchor = OoxmlPositionKeywords.MapAnchor(frameProperties.VerticalPosition?.InnerText, TableAnchor.Text),
                YOffsetPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.Y?.InnerText),
                WidthPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.Width?.InnerText),
                HeightPoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.Height?.InnerText),
                Wrap = OoxmlPositionKeywords.MapFrameWrap(frameProperties.Wrap?.InnerText),
                HSpacePoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.HorizontalSpace?.InnerText) ?? 0,
                VSpacePoints = OoxmlMeasure.SignedTwipsOrUniversalToPoints(frameProperties.VerticalSpace?.InnerText) ?? 0,
                DropCap = OoxmlPositionKeywords.MapDropCap(frameProperties.DropCap?.InnerText),
                LineCount = OoxmlMeasure.TryParseNumber(frameProperties.Lines?.InnerText, out var lines)
                    ? (int)Math.Round(lines)
                    : null
            };
        }

        // The flag is set even when ReadShadingFill yields null, so a shd that clears the fill
        // still overrides an inherited one.
        var shading = properties.GetFirstChild<Shading>();
        if (shading is not null)
        {
            result.ShadingFillHex = TableFormatReader.ReadShadingFill(shading);
            result.ShadingSpecified = true;
        }

        // A w:pBdr with no recognized side returns null here and leaves Borders to be inherited.
        var paragraphBorders = ReadParagraphBorders(properties.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders>());
        if (paragraphBorders is not null) result.Borders = paragraphBorders;

        ReadTabs(properties.GetFirstChild<Tabs>(), result);

        var numberingProperties = properties.GetFirstChild<NumberingProperties>();
        if (numberingProperties is not null)
        {
            // Unparseable ids or levels leave the field unset; a numId of "0" is stored as 0.
            if (OoxmlToken.LenientInt(numberingProperties.NumberingId?.Val?.InnerText) is { } id) result.NumberingId = id;
            if (OoxmlToken.LenientInt(numberingProperties.NumberingLevelReference?.Val?.InnerText) is { } level) result.NumberingLevel = level;
        }

        return result;
    }

    /// <summary>Reads w:tabs: explicit tab definitions are keyed by their signed position in twips,
    /// and w:val="clear" entries are collected separately so they can remove inherited stops.</summary>
    private static void ReadTabs(Tabs? tabs, ParagraphPropertiesDelta result)
    {
        // A missing w:tabs leaves both tab collections null, which is how Overlay and Build tell
        // that no tabs were given.
        if (tabs is null) return;
        foreach (var definition in tabs.Elements<DocumentFormat.OpenXml.Wordprocessing.TabStop>())
        {
            var position = OoxmlMeasure.SignedTwipsOrUniversalToTwips(definition.Position?.InnerText);
            // Entries whose position does not parse are skipped.
            if (position is not { } value24) continue;
            // int16 overflow keeps the signed-wrap key
            var value = (int)(short)(long)Math.Round(value24);
            // A clear is only recorded here; it does not remove a definition at the same key
            // within this same w:tabs. Overlay later applies the clears after the definitions.
            if (OoxmlToken.RawText(definition.Val) == "clear")
            {
                (result.TabClearsByTwip ??= []).Add(value);
            }
            else
            {
                // an absent val maps to a left tab
                var stop = new TabStop(UnitConversions.TwipsToPoints(value),
                    MapTabAlignment(OoxmlToken.RawText(definition.Val)),
                    MapTabLeader(OoxmlToken.RawText(definition.Leader)));
                (result.TabStopsByTwip ??= [])[value] = stop;
            }
        }
    }

    /// <summary>
    /// When either side is null, the other input is returned as the same reference; only when both
    /// exist is a new object built, side by side.
    /// </summary>
    private static ParagraphBorders? MergeBorders(ParagraphBorders? baseBorders, ParagraphBorders? overrideBorders)
    {
        if (overrideBorders is null) return baseBorders;
        if (baseBorders is null) return overrideBorders;
        return new ParagraphBorders
        {
            Top = overrideBorders.Top ?? baseBorders.Top,
            Left = overrideBorders.Left ?? baseBorders.Left,
            Bottom = overrideBorders.Bottom ?? baseBorders.Bottom,
            Right = overrideBorders.Right ?? baseBorders.Right,
            Between = overrideBorders.Between ?? baseBorders.Between
        };
    }

    /// <summary>
    /// Returns null when none of the five sides is present, so an empty w:pBdr does not override
    /// inherited borders.
    /// </summary>
    private static ParagraphBorders? ReadParagraphBorders(DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders? source)
    {
        if (source is null) return null;

        var top = ReadParagraphBorder(source.TopBorder);
        var left = ReadParagraphBorder(source.LeftBorder);
        var bottom = ReadParagraphBorder(source.BottomBorder);
        var right = ReadParagraphBorder(source.RightBorder);
        var between = ReadParagraphBorder(source.BetweenBorder);
        if (top is null && left is null && bottom is null && right is null && between is null) return null;

        return new ParagraphBorders { Top = top, Left = left, Bottom = bottom, Right = right, Between = between };
    }

    private static ParagraphBorder? ReadParagraphBorder(BorderType? border)
    {
        if (border is null) return null;

        // A None border keeps its space but forces size 0 and no color, which lets it override an
        // ancestor's side.
        var style = TableFormatReader.ClassifyBorderStyle(OoxmlToken.RawText(border.Val));
        // Space is stored as read, with no unit conversion, while size goes through the
        // eighth-point conversion; a missing or bad space gives 0.
        var spacePoints = OoxmlMeasure.TryParseNumber(border.Space?.InnerText, out var space) ? space : 0;
        if (style == TableBorderStyle.None) return new ParagraphBorder(TableBorderStyle.None, 0, spacePoints, null);

        var size = OoxmlMeasure.EighthPointsToPoints(border.Size?.InnerText, 0);
        var colorToken = border.Color?.Value;
        // Blank or "auto" colors become null and others are upper-cased, so "ff0000" gives
        // "FF0000".
        var color = string.IsNullOrWhiteSpace(colorToken) || colorToken.Equals("auto", StringComparison.OrdinalIgnoreCase)
            ? null
            : colorToken.ToUpperInvariant();
        // Only an explicit true counts; a missing or unparseable shadow reads as false.
        var shadow = OoxmlToken.OnOff(border.Shadow?.InnerText) == true;

        return new ParagraphBorder(style, size, spacePoints, color, shadow);
    }

    private static LineSpacing? MapLineSpacing(SpacingBetweenLines spacing)
    {
        // An absent or unparseable w:line leaves the property unset.
        if (OoxmlMeasure.SignedTwipsOrUniversalToTwips(spacing.Line?.Value) is not { } value) return null;
        var lineRule = OoxmlToken.RawText(spacing.LineRule);
        // A missing lineRule is treated the same as "auto".
        if (lineRule is null || lineRule == "auto") return new LineSpacing(LineSpacingRule.Auto, Math.Abs(value) / 240d);

        var points = UnitConversions.TwipsToPoints(Math.Abs(value));
        if (lineRule == "atLeast") return new LineSpacing(LineSpacingRule.AtLeast, points);
        if (lineRule == "exact") return new LineSpacing(LineSpacingRule.Exact, points);

        // Any unrecognized token keeps the "auto" semantics: proportional at |line|/240.
        return new LineSpacing(LineSpacingRule.Auto, Math.Abs(value) / 240d);
    }

    /// <summary>
    /// Never returns null: left, start, numTab and any unknown token all give Start, so a present
    /// w:jc always overrides.
    /// </summary>
    private static TextAlignment MapAlignment(string value) => value switch
    {
        "center" => TextAlignment.Center,
        "numTab" or "start" or "left" => TextAlignment.Start,
        "right" or "end" => TextAlignment.End,
        "both" or "distribute" or "lowKashida" or "mediumKashida" or "highKashida" or "thaiDistribute" => TextAlignment.Justify,
        _ => TextAlignment.Start
    };

    /// <summary>
    /// "end" maps to Right, while "left", "start", a missing value and any other token give Left.
    /// "clear" is handled before this is called.
    /// </summary>
    private static TabAlignment MapTabAlignment(string? value) => value switch
    {
        "center" => TabAlignment.Center,
        "right" or "end" => TabAlignment.Right,
        "decimal" => TabAlignment.Decimal,
        "bar" => TabAlignment.Bar,
        _ => TabAlignment.Left
    };

    /// <summary>
    /// "heavy" shares Underscore with "underscore"; a missing or unknown leader gives None.
    /// </summary>
    private static TabLeader MapTabLeader(string? value) => value switch
    {
        "dot" => TabLeader.Dot,
        "hyphen" => TabLeader.Hyphen,
        "underscore" or "heavy" => TabLeader.Underscore,
        "middleDot" => TabLeader.MiddleDot,
        _ => TabLeader.None
    };

    /// <summary>
    /// Reads an on/off paragraph-property element; the val token decides (0/false/off read as off).
    /// </summary>
    private static bool IsOn(OnOffType onOff) => OoxmlToken.IsOn(onOff);

    /// <summary>
    /// Three-state read for on/off attributes (beforeAutospacing / afterAutospacing);
    /// null when the attribute is not specified.
    /// </summary>
    private static bool? OnOff(OnOffValue? value) => OoxmlToken.OnOff(value);
}
