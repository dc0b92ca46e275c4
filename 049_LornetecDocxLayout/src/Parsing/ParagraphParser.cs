using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;

namespace Lornetec.Docx.Layout.Parsing;

internal static partial class ParagraphParser
{
    /// <summary>
    /// The direct <c>w:pPr</c> (when present) followed by every layer of the resolved paragraph-style chain.
    /// The spacing and indentation diagnostics search across all the layers because Word inherits those
    /// attributes from the style just as readily as from the paragraph itself.
    /// </summary>
    private static IEnumerable<OpenXmlElement> CandidateProperties(
        ParagraphProperties? directProperties, IReadOnlyList<OpenXmlElement> styleLayers)
    {
        if (directProperties is not null)
        {
            yield return directProperties;
        }

        foreach (var layer in styleLayers)
        {
            yield return layer;
        }
    }

    private static string Origin(bool direct) => direct ? "direct w:pPr" : "the paragraph style chain";

    private static void ReportLineUnitSpacing(
        ParagraphProperties? directProperties, IReadOnlyList<OpenXmlElement> styleLayers,
        string sourcePath, List<Diagnostic> diagnostics)
    {
        var reportedBefore = false;
        var reportedAfter = false;
        foreach (var layer in CandidateProperties(directProperties, styleLayers))
        {
            var spacing = layer.GetFirstChild<SpacingBetweenLines>();
            if (spacing is null)
            {
                continue;
            }

            // The direct pPr is always yielded first, so reference identity with it is the only
            // way to tell a direct layer from a style layer for the message origin.
            var direct = ReferenceEquals(layer, directProperties);

            // Only the first layer carrying a non-empty value is reported, so a style's value
            // hidden by a more specific layer never produces a second notice.
            if (!reportedBefore && spacing.BeforeLines?.InnerText is { Length: > 0 } beforeLines)
            {
                reportedBefore = true;
                Report("beforeLines", beforeLines, "@w:before", direct);
            }

            if (!reportedAfter && spacing.AfterLines?.InnerText is { Length: > 0 } afterLines)
            {
                reportedAfter = true;
                Report("afterLines", afterLines, "@w:after", direct);
            }

            // Stop once both attributes are reported; later, less specific layers could only
            // repeat them.
            if (reportedBefore && reportedAfter)
            {
                return;
            }
        }

        void Report(string attribute, string raw, string shadowed, bool direct)
        {
            diagnostics.Add(new Diagnostic(
                "paragraph-spacing-line-units-unsupported",
                DiagnosticSeverity.Info,
                $"w:spacing/@w:{attribute}={raw} (line-unit spacing, §17.3.1.33, from {Origin(direct)}) is " +
                $"not yet honoured; only absolute {shadowed} is applied.",
                sourcePath));
        }
    }

    private static void ReportCharacterUnitIndentation(
        ParagraphProperties? directProperties, IReadOnlyList<OpenXmlElement> styleLayers,
        string sourcePath, List<Diagnostic> diagnostics)
    {
        // One flag per attribute (pair), indexed by a fixed slot, so each is reported at most once, from
        // the most specific layer that carries it.
        var seen = new bool[4];
        foreach (var layer in CandidateProperties(directProperties, styleLayers))
        {
            var indentation = layer.GetFirstChild<Indentation>();
            if (indentation is null)
            {
                continue;
            }

            var direct = ReferenceEquals(layer, directProperties);
            // When both are present, the bidi-aware startChars wins over the legacy leftChars, and
            // only one notice is raised for the pair. The same applies to endChars/rightChars.
            Report(0, indentation.StartCharacters?.InnerText ?? indentation.LeftChars?.InnerText,
                "startChars/leftChars", "@w:start/@w:left", direct);
            Report(1, indentation.EndCharacters?.InnerText ?? indentation.RightChars?.InnerText,
                "endChars/rightChars", "@w:end/@w:right", direct);
            Report(2, indentation.FirstLineChars?.InnerText, "firstLineChars", "@w:firstLine", direct);
            Report(3, indentation.HangingChars?.InnerText, "hangingChars", "@w:hanging", direct);
        }

        void Report(int slot, string? raw, string attribute, string shadowed, bool direct)
        {
            if (seen[slot] || raw is not { Length: > 0 })
            {
                return;
            }

            // The slot is marked before the zero check. An explicit zero on a more specific layer
            // therefore also silences a non-zero value inherited from a less specific one.
            seen[slot] = true;

            // A zero character count is skipped: reporting it would flag every `w:leftChars="0"` as a
            // fidelity gap.
            if (OoxmlToken.LenientInt(raw) is 0)
            {
                return;
            }

            diagnostics.Add(new Diagnostic(
                "paragraph-indent-char-units-unsupported",
                DiagnosticSeverity.Info,
                $"w:ind/@w:{attribute}={raw} (character-unit indentation, hundredths of a character, " +
                $"§17.3.1.12, from {Origin(direct)}) is not yet honoured; the cached {shadowed} twips " +
                "are applied instead, and §17.3.1.12 says those are superseded by this value.",
                sourcePath));
        }
    }

    /// <summary>
    /// Parses a <c>w:p</c> into a <see cref="ParagraphModel"/>. Its sibling <see cref="ParseParagraphs"/> runs
    /// it and splits the result at every field paragraph break.
    /// </summary>
    internal static ParagraphModel ParseParagraph(
        Paragraph paragraph, string sourcePath, ParseContext ctx,
        TableStyleParagraphContext? tableStyle = null)
    {
        var (paragraphProperties, numberingRef, styleId, markDirect) = ResolveParagraphProperties(paragraph.ParagraphProperties, ctx, tableStyle);

        var styleParagraphProperties = ctx.StyleResolver.ParagraphStyleLayers(styleId);

        // The built properties' style id is replaced with the resolved one, which may come from
        // the table style rather than direct pStyle.
        var paragraphModelProperties = paragraphProperties.Build() with { StyleId = styleId };

        // The field reader must start this paragraph before the inlines are parsed, because their
        // field state is tracked against these properties.
        ctx.FieldReader.BeginParagraph(paragraphModelProperties);
        ReportLineUnitSpacing(paragraph.ParagraphProperties, styleParagraphProperties, sourcePath, ctx.Diagnostics);
        ReportCharacterUnitIndentation(paragraph.ParagraphProperties, styleParagraphProperties, sourcePath, ctx.Diagnostics);

        Model.ParagraphProperties? previousProperties = null;
        string? propertyChangeAuthor = null;
        DateTimeOffset? propertyChangeDate = null;
        if (paragraph.ParagraphProperties?.GetFirstChild<ParagraphPropertiesChange>() is { } propertyChange)
        {
            propertyChangeAuthor = propertyChange.Author?.Value;
            propertyChangeDate = OoxmlToken.LenientDate(propertyChange.Date);
            // The pre-change properties go through the same resolution as the current ones, but
            // their numbering reference and mark-direct values are discarded. Only the properties
            // and style id feed PreviousProperties.
            var (previousDelta, _, previousStyleId, _) = ResolveParagraphProperties(propertyChange.ParagraphPropertiesExtended, ctx, tableStyle);
            previousProperties = previousDelta.Build() with { StyleId = previousStyleId };
        }

        // §17.3.1.29's paragraph mark is governed only by the paragraph's own `w:pPr/w:rPr` and the
        // paragraph-style chain -- never by what the runs inside the paragraph carry -- so its rendered
        // face is resolved against that source alone.
        var markProperties = paragraph.ParagraphProperties?.ParagraphMarkRunProperties;
        var paragraphMarkSpec = RunPropertiesDelta.Read(
            markProperties, ctx.StyleResolver.Theme, ctx.StyleResolver.ThemeColors,
            ctx.StyleResolver.OpenTypeFeatures);
        var markStyleId = markProperties?.GetFirstChild<RunStyle>()?.Val?.Value;
        var markRunProperties = RunPropertyResolver.ResolveCascade(
            markStyleId, paragraphMarkSpec, ctx.StyleResolver, markDirect);

        var markIsDeleted = markProperties?.GetFirstChild<Deleted>() is not null
                            || markProperties?.GetFirstChild<MoveFrom>() is not null;
        // A moveTo destination mark is treated as an insertion, just as moveFrom counts as a
        // deletion above.
        var markInsertion = markProperties?.GetFirstChild<Inserted>()
                            ?? (TrackChangeType?)markProperties?.GetFirstChild<MoveTo>();
        var markIsInsertion = markInsertion is not null;
        var markInsertionAuthor = markInsertion?.Author?.Value;
        var markInsertionDate = OoxmlToken.LenientDate(markInsertion?.Date);
        var markSpecVanish = markProperties?.GetFirstChild<SpecVanish>();
        // A specVanish with no w:val counts as on, matching OOXML on/off defaults.
        var markIsStyleSeparator = markSpecVanish is not null && (OoxmlToken.OnOff(markSpecVanish.Val) ?? true);
        var markIsVanished = markIsStyleSeparator || markRunProperties.Vanish;
        // A deleted mark is never treated as hidden, even when vanished. Its run-in is left to the
        // tracked-deletion handling.
        var markIsHidden = !markIsDeleted && markIsVanished;
        if (markIsHidden)
        {
            ctx.Diagnostics.Add(new Diagnostic(
                "paragraph-mark-suppressed-run-in",
                DiagnosticSeverity.Info,
                "A hidden paragraph mark (w:pPr/w:rPr/w:specVanish or w:vanish) hides the pilcrow; layout runs " +
                "the next surviving paragraph in on the same line.",
                sourcePath));
        }

        // §17.3.2.40's `start` bound for the mark, from the paragraph's own `w:rPr/w:b`; null when the
        // mark says nothing at all and the first run governs alone.
        var markDirectBold = paragraphMarkSpec.Bold;

        var inlines = FieldReferenceRewriter.RewriteCrossReferenceFields(
            InlineParser.ParseParagraphInlines(paragraph, sourcePath, ctx, markDirect), ctx.BookmarkNames, markDirectBold);

        // This is read after the inlines are parsed, so it reflects whether the paragraph mark
        // itself falls inside a field code.
        var insideFieldCode = ctx.FieldReader.IsInsideFieldCode();

        // The concrete `w:bookmarkStart` names this paragraph anchors: raw names with duplicates, no Trim
        // and no null-coalescing.  Only names a PAGEREF targets are collected, so a document without such
        // targets shares one empty list across all its paragraphs.
        IReadOnlyList<string> bookmarkStarts = Array.Empty<string>();
        // The descendant scan is skipped entirely when no PAGEREF targets exist.
        if (ctx.PageRefTargets.Count > 0)
        {
            List<string>? targetStarts = null;
            foreach (var start in paragraph.Descendants<BookmarkStart>())
            {
                var name = start.Name?.Value;
                if (name is { Length: > 0 } && ctx.PageRefTargets.Contains(name))
                {
                    (targetStarts ??= []).Add(name);
                }
            }

            // When targets exist but none match here, each paragraph still gets its own empty list
            // rather than the shared array.
            bookmarkStarts = targetStarts ?? new List<string>();
        }

        // A mark inside a field code runs into the next paragraph unless the mark is deleted.
        return new ParagraphModel(paragraphModelProperties with
        {
            DeletedParagraphMark = markIsDeleted,
            InsertedParagraphMark = markIsInsertion,
            RunInWithNext = markIsHidden || (insideFieldCode && !markIsDeleted),
            MarkIsStyleSeparator = markIsStyleSeparator,
            PreviousProperties = previousProperties,
            NumberingChangeAuthor = propertyChangeAuthor,
            NumberingChangeDate = propertyChangeDate,
            MarkInsertionAuthor = markInsertionAuthor,
            MarkInsertionDate = markInsertionDate,
        }, inlines)
        {
            SourcePath = sourcePath,
            MarkRunProperties = markRunProperties,
            MarkDirectBold = markDirectBold,
            MarkInsideFieldCode = insideFieldCode,
            BookmarkStarts = bookmarkStarts,
        };
    }

    /// <summary>
    /// Parses a <c>w:p</c> into the paragraph model(s) it contributes to layout, splitting at every field
    /// paragraph break: each piece before a break takes the break's properties, and the remainder keeps
    /// the paragraph's own.
    /// </summary>
    internal static IReadOnlyList<ParagraphModel> ParseParagraphs(
        Paragraph paragraph, string sourcePath, ParseContext ctx,
        TableStyleParagraphContext? tableStyle = null)
    {
        var parsed = ParseParagraph(paragraph, sourcePath, ctx, tableStyle);

        List<ParagraphModel>? pieces = null;
        var consumed = 0;
        // Each FieldParagraphBreak closes the inlines since the previous break, and the break
        // itself is dropped. For example, [a, B1, b, c, B2, d] yields [a] with B1's properties,
        // [b, c] with B2's, and a remainder [d] with the paragraph's own.
        for (var i = 0; i < parsed.Inlines.Count; i++)
        {
            if (parsed.Inlines[i] is not FieldParagraphBreak fieldBreak)
            {
                continue;
            }

            pieces ??= [];
            // The name index is read before Add runs, so pieces are numbered from fieldPara[0].
            pieces.Add(new ParagraphModel(fieldBreak.Properties,
                parsed.Inlines.Skip(consumed).Take(i - consumed).ToArray())
            {
                SourcePath = $"{parsed.SourcePath}/fieldPara[{pieces.Count}]",
                MarkRunProperties = parsed.MarkRunProperties,
                MarkDirectBold = parsed.MarkDirectBold,
            });
            consumed = i + 1;
        }

        // No field break passes through unchanged.
        if (pieces is null)
        {
            return [parsed];
        }

        // Only the remainder keeps the tracked-change flags, run-in, field-code state and bookmark
        // starts, since it ends at the paragraph's real mark. Earlier pieces carry only the mark's
        // run properties and bold.
        pieces.Add(parsed with { Inlines = parsed.Inlines.Skip(consumed).ToArray() });
        return pieces;
    }

    /// <summary>
    /// A default paragraph without content whose mark carries the document's default run properties.
    /// </summary>
    internal static ParagraphModel BuildDefaultBodyParagraph(StyleResolver styleResolver)
    {
        var (properties, runProperties) = styleResolver.ResolveDefaultParagraph();
        // There are no inlines, so the mark's run properties alone determine this paragraph's line
        // height.
        return new ParagraphModel(properties, [])
        {
            MarkRunProperties = runProperties,
        };
    }
}
