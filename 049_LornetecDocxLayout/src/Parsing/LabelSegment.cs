/*
 * Builds the numbering label in front of a paragraph's inlines. The label can be text segments, a
 * picture bullet, a deleted number, or only the tab left by a removed number. Each entry point
 * takes the label's run style from the paragraph mark's run properties overlaid with the level's
 * run properties. It decorates inserted or deleted parts as revisions, then adds the level suffix
 * (tab or space) ahead of the paragraph's original inlines. Results are new paragraph records
 * built with `with`, and adding a tab suffix may also add a tab stop at the start indent.
 */
namespace Lornetec.Docx.Layout.Parsing;

using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

/// <summary>
/// One piece of label text with its revision state, plus the author and date that go into its
/// revision marker.
/// </summary>
internal readonly record struct LabelSegment(string Text, LabelRevision Revision, string? Author, DateTimeOffset? Date);

internal static class NumberingLabelBuilder
{
    /// <summary>
    /// Indents and tab positions within this distance count as equal, or as zero when compared
    /// against zero.
    /// </summary>
    private const double IndentMatchTolerance = 1e-06;

    /// <summary>
    /// Only Inserted and Deleted segments get decoration and a marker; any other revision value
    /// returns the style unchanged with a null marker.
    /// </summary>
    private static (RunProperties Style, RevisionMarker? Marker) ApplyLabelRevision(
        RunProperties style,
        LabelSegment segment)
        => segment.Revision switch
        {
            LabelRevision.Inserted => MarkRevision(style, segment, RevisionKind.Insert),
            LabelRevision.Deleted => MarkRevision(style, segment, RevisionKind.Delete),
            _ => (style, null),
        };

    private static (RunProperties Style, RevisionMarker? Marker) MarkRevision(
        RunProperties style,
        LabelSegment segment,
        RevisionKind kind)
    {
        // A fresh revision context is built for each segment from its own author and date, then
        // used both to decorate the style and to build the marker.
        var context = RevisionDecorator.EnterRevision(null, kind, segment.Author, segment.Date);
        return (
            RevisionDecorator.ApplyRevisionDecoration(style, context),
            RevisionDecorator.MarkerFor(context));
    }

    private static RunProperties LabelStyle(ParagraphModel paragraph, NumberingLevel level)
    {
        // The paragraph mark's run properties are the inherited base, so a hidden mark normally
        // hides the label as well; the branch below lifts that only for style-separator marks.
        var style = ApplyLevelRunProperties(paragraph.MarkRunProperties, level.RunProperties);
        if (paragraph.Properties.MarkIsStyleSeparator && style.Vanish)
        {
            var visible = style with
            {
                Vanish = false,
            };
            style = visible;
        }

        return style;
    }

    private static RunProperties WhitespaceStyle(RunProperties style)
    {
        // Underline and both strikethroughs are cleared so the tab gap is not drawn with a line,
        // while the other label properties stay.
        var result = style with
        {
            Underline = UnderlineStyle.None,
            Strikethrough = false,
            DoubleStrikethrough = false,
        };
        return result;
    }

    /// <summary>
    /// For example a source path of "body/p[3]" gives "body/p[3]/numbering-label"; a null or empty
    /// path gives just "numbering-label".
    /// </summary>
    private static string LabelSourcePath(ParagraphModel paragraph)
        => string.IsNullOrEmpty(paragraph.SourcePath)
            ? "numbering-label"
            : $"{paragraph.SourcePath}/numbering-label";

    internal static ParagraphModel PrependHangingLabel(
        ParagraphModel paragraph,
        NumberingLevel level,
        List<LabelSegment> segments)
    {
        // When no segment has any text the paragraph comes back untouched and no suffix is added.
        if (segments.Count == 0 || segments.All(segment => segment.Text.Length == 0))
            return paragraph;

        if (level.Suffix == LevelSuffix.Space)
        {
            // The space is folded into the last segment's text so it shares that segment's style
            // and revision; this writes back into the caller's list.
            var last = segments[^1];
            segments[^1] = last with { Text = last.Text + " " };
        }

        var style = LabelStyle(paragraph, level);
        var labelSourcePath = LabelSourcePath(paragraph);
        var alignment = level.Alignment;
        // A leading page or column break stays in front of the label: inlines [Break(Page), "A"]
        // with segment "1." and a tab suffix become [Break, "1.", Tab, "A"].
        var labelOwnsPageBreak = paragraph.Inlines is { Count: >= 1 } existing &&
            existing[0] is Break { Kind: BreakKind.Page or BreakKind.Column };
        var breakPrefix = labelOwnsPageBreak ? 1 : 0;
        // Capacity covers the original inlines, every segment, and one possible tab.
        var inlines = new List<Inline>(paragraph.Inlines.Count + segments.Count + 1);
        inlines.AddRange(paragraph.Inlines.Take(breakPrefix));
        foreach (var segment in segments)
        {
            var (runStyle, revision) = ApplyLabelRevision(style, segment);
            inlines.Add(new TextRun(segment.Text, runStyle)
            {
                SourcePath = labelSourcePath,
                IsNumberingLabel = true,
                LabelAlignment = alignment,
                Revision = revision,
            });
        }
        var properties = paragraph.Properties;
        // Only the tab suffix adds an inline here; a space suffix was already folded into the
        // text, and any other suffix adds nothing.
        if (level.Suffix == LevelSuffix.Tab)
        {
            inlines.Add(new Tab { SourcePath = labelSourcePath, RunProperties = WhitespaceStyle(style) });
            properties = NormalizeTabSticky(properties);
        }
        // The remaining original inlines follow, skipping the break that was already copied in
        // front.
        inlines.AddRange(paragraph.Inlines.Skip(breakPrefix));
        return paragraph with { Inlines = inlines, Properties = properties };
    }

    /// <summary>
    /// Visible picture-bullet label as a dedicated picture inline, then the level
    /// suffix.  A non-empty <paramref name="deletedLabel"/> is emitted first as a
    /// deleted run before the picture.
    /// </summary>
    internal static ParagraphModel PrependPictureBulletLabel(
        ParagraphModel paragraph,
        NumberingLevel level,
        string? deletedLabel = null,
        string? deletedAuthor = null,
        DateTimeOffset? deletedDate = null)
    {
        // Callers must only use this for a level that has a picture bullet; a null PictureBullet
        // fails as soon as its members are read.
        var picture = level.PictureBullet!;
        var labelSourcePath = LabelSourcePath(paragraph);
        var style = LabelStyle(paragraph, level);
        var inlines = new List<Inline>(paragraph.Inlines.Count + 3);
        // The deleted text run carries no LabelAlignment, unlike the runs made from hanging-label
        // segments.
        if (deletedLabel is { Length: > 0 })
        {
            var (deletedStyle, marker) = ApplyLabelRevision(
                style,
                new LabelSegment(deletedLabel, LabelRevision.Deleted, deletedAuthor, deletedDate));
            inlines.Add(new TextRun(deletedLabel, deletedStyle)
            {
                SourcePath = labelSourcePath,
                IsNumberingLabel = true,
                Revision = marker,
            });
        }

        // The picture is sized by the bullet's width and height in points and carries the
        // undecorated label style.
        inlines.Add(new ImageRunModel(picture.Image, picture.WidthPoints, picture.HeightPoints)
        {
            SourcePath = labelSourcePath,
            IsNumberingLabel = true,
            Style = style,
        });

        var properties = paragraph.Properties;
        // Here a space suffix becomes its own run without the numbering-label flag, and a suffix
        // other than tab or space adds nothing.
        switch (level.Suffix)
        {
            case LevelSuffix.Tab:
                inlines.Add(new Tab { SourcePath = labelSourcePath, RunProperties = WhitespaceStyle(style) });
                properties = NormalizeTabSticky(properties);
                break;
            case LevelSuffix.Space:
                inlines.Add(new TextRun(" ", style) { SourcePath = labelSourcePath });
                break;
        }

        // Unlike PrependHangingLabel, no leading break is kept in front, so every original inline
        // follows the label.
        inlines.AddRange(paragraph.Inlines);
        return paragraph with { Inlines = inlines, Properties = properties };
    }

    /// <summary>Deleted numbering label run, followed by the level suffix.</summary>
    internal static ParagraphModel PrependDeletedNumber(
        ParagraphModel paragraph,
        NumberingLevel level,
        string label,
        string? author,
        DateTimeOffset? date)
    {
        // An empty label has no text to mark as deleted.
        if (label.Length == 0)
            return paragraph;

        var style = LabelStyle(paragraph, level);
        // Only the deleted style and marker are used for the text run, so a space suffix appended
        // below is marked deleted together with the number.
        var (deletedStyle, marker) = ApplyLabelRevision(
            style,
            new LabelSegment(label, LabelRevision.Deleted, author, date));
        var inlines = new List<Inline>(paragraph.Inlines.Count + 2)
        {
            new TextRun(level.Suffix == LevelSuffix.Space ? label + " " : label, deletedStyle)
            {
                SourcePath = LabelSourcePath(paragraph),
                Revision = marker,
            },
        };

        if (level.Suffix == LevelSuffix.Tab)
        {
            // The tab gets the plain label style with no revision marker, and the paragraph
            // properties are returned unchanged on this path.
            inlines.Add(new Tab { SourcePath = LabelSourcePath(paragraph), RunProperties = style });
        }

        inlines.AddRange(paragraph.Inlines);
        return paragraph with { Inlines = inlines };
    }

    /// <summary>Keeps the tab suffix of a removed number.</summary>
    internal static ParagraphModel PrependRemovedNumberSuffix(
        ParagraphModel paragraph,
        NumberingLevel level)
    {
        // Only a tab suffix is kept.
        if (level.Suffix != LevelSuffix.Tab)
            return paragraph;

        // Without a first-line or hanging indent there is no gap for the tab to restore.
        if (Math.Abs(paragraph.Properties.FirstLineIndent) <= IndentMatchTolerance)
            return paragraph;

        // The kept tab leads the inlines, and the paragraph may gain a tab stop at its start
        // indent as in the other tab paths.
        var style = LabelStyle(paragraph, level);
        var inlines = new List<Inline>(paragraph.Inlines.Count + 1)
        {
            new Tab
            {
                SourcePath = LabelSourcePath(paragraph),
                RunProperties = WhitespaceStyle(style),
            },
        };
        inlines.AddRange(paragraph.Inlines);
        return paragraph with { Inlines = inlines, Properties = NormalizeTabSticky(paragraph.Properties) };
    }

    /// <summary>
    /// Properties specified on the level override inherited ones; <c>null</c> preserves
    /// them, except underline, which is not inherited.
    /// </summary>
    internal static RunProperties ApplyLevelRunProperties(
        RunProperties inherited,
        NumberingLevelRunProperties? level)
    {
        // A level that specifies color with a null value means automatic color: Color becomes
        // Black and AutomaticColor true; with an explicit red, Color is red and AutomaticColor
        // false; otherwise both are inherited.
        var color = level is { ColorSpecified: true }
            ? level.Color ?? ColorRgb.Black
            : inherited.Color;
        var automaticColor = level is { ColorSpecified: true }
            ? level.Color is null
            : inherited.AutomaticColor;
        // Equal inherited shading and highlight are read as a highlight that came from shading, so
        // that highlight is not carried onto the label.
        var usesShading = inherited.ShadingColor is { } inheritedShading &&
            inherited.HighlightColor is { } inheritedHighlight &&
            inheritedShading == inheritedHighlight;
        var inheritedHighlightIfShading = usesShading ? null : inherited.HighlightColor;
        // If the level specifies highlight, its highlight and shading are both taken; otherwise
        // the inherited highlight (unless shading-derived) pairs with the level's shading, so
        // inherited shading is never kept. Inherited yellow highlight and yellow shading with no
        // level give null and null.
        var (highlight, shading) = level is { HighlightSpecified: true }
            ? (level.HighlightColor, level.ShadingColor)
            : (inheritedHighlightIfShading, level?.ShadingColor);
        // Each other property takes the level's value when non-null and the inherited one
        // otherwise; Underline falls back to default instead.
        var result = inherited with
        {
            FontFamily = level?.FontFamily ?? inherited.FontFamily,
            EastAsianFontFamily = level?.EastAsianFontFamily ?? inherited.EastAsianFontFamily,
            ComplexScriptFontFamily = level?.ComplexScriptFontFamily ?? inherited.ComplexScriptFontFamily,
            FontHint = level?.FontHint ?? inherited.FontHint,
            FontSize = level?.FontSize ?? inherited.FontSize,
            Bold = level?.Bold ?? inherited.Bold,
            Italic = level?.Italic ?? inherited.Italic,
            Caps = level?.Caps ?? inherited.Caps,
            SmallCaps = level?.SmallCaps ?? inherited.SmallCaps,
            Underline = level?.Underline ?? default,
            Strikethrough = level?.Strikethrough ?? inherited.Strikethrough,
            DoubleStrikethrough = level?.DoubleStrikethrough ?? inherited.DoubleStrikethrough,
            Vanish = level?.Vanish ?? inherited.Vanish,
            Color = color,
            AutomaticColor = automaticColor,
            HighlightColor = highlight,
            ShadingColor = shading,
            CharacterSpacing = level?.CharacterSpacing ?? inherited.CharacterSpacing,
            CharacterScale = level?.CharacterScale ?? inherited.CharacterScale,
            VerticalPositionPoints = level?.VerticalPositionPoints ?? inherited.VerticalPositionPoints,
            VertAlign = level?.VertAlign ?? inherited.VertAlign,
            BoldComplexScript = level?.BoldComplexScript ?? inherited.BoldComplexScript,
            ItalicComplexScript = level?.ItalicComplexScript ?? inherited.ItalicComplexScript,
            FontSizeComplexScript = level?.FontSizeComplexScript ?? inherited.FontSizeComplexScript,
        };
        return result;
    }

    /// <summary>
    /// The label tab carries the hanging indentation itself, so anchor it at the
    /// start indent — but only when the paragraph hangs, that indent exists and no
    /// stop already sits there, and without disturbing the paragraph's own tab stops.
    /// </summary>
    private static ParagraphProperties NormalizeTabSticky(ParagraphProperties properties)
    {
        // Only hanging paragraphs get an anchor: FirstLineIndent must be below minus the
        // tolerance, so zero or positive first-line indents return unchanged.
        if (properties.FirstLineIndent >= -IndentMatchTolerance)
            return properties;

        var anchor = properties.StartIndent;
        // No stop is added when the start indent is zero or negative, or when a stop already sits
        // within the tolerance of it.
        if (anchor <= IndentMatchTolerance ||
            properties.TabStops.Any(stop => Math.Abs(stop.Position - anchor) <= IndentMatchTolerance))
        {
            return properties;
        }

        // For example StartIndent 36 with stops at [72] gives [36, 72]: the new left-aligned,
        // leaderless stop is merged in and the array re-sorted so positions stay ascending.
        var tabStops = properties.TabStops
            .Append(new TabStop(anchor, TabAlignment.Left, TabLeader.None))
            .OrderBy(stop => stop.Position)
            .ToArray();
        var result = properties with
        {
            TabStops = tabStops,
        };
        return result;
    }
}
