/*
 * Two static helpers turn parsed markup into layout-model values. RunTokenMap turns run attribute
 * strings into enums or characters, and any value it does not recognize falls to a default.
 * SectionAssembler parses the body once and strips numbering from bare marks that sit before
 * continuous sections, then resolves numbering. It then splits the blocks into sections at each
 * paragraph-level sectPr, absorbing empty marks at continuous seams and handing their paragraph
 * properties to the section that follows. After adding the body-level section, it fills in page
 * geometry that a sectPr omits, first from the established page size and then, for continuous
 * sections, from the next section.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;
using SectionBreakType = Lornetec.Docx.Layout.Model.SectionBreakType;
using ParagraphProperties = Lornetec.Docx.Layout.Model.ParagraphProperties;
using Break = Lornetec.Docx.Layout.Model.Break;
using SoftHyphen = Lornetec.Docx.Layout.Model.SoftHyphen;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>Maps run-level markup values (symbols, breaks, positional tabs) to model values.</summary>
internal static class RunTokenMap
{
    // ST_SymStr w:char is a hex code. A value below 1000 hex is a symbol-font code and is moved into the F000 Private Use
    // Area; surrogate code points and values beyond the Unicode range are rejected.
    internal static string? ParseSymbolChar(string? charHex)
    {
        // Null, empty or non-hex text yields null rather than an exception, and so does a value
        // too large for an int; NumberStyles.HexNumber also rejects a leading "0x".
        if (string.IsNullOrEmpty(charHex) || !int.TryParse(charHex, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var value))
        {
            return null;
        }

        if (value < 0x1000)
        {
            // The OR acts as an addition because such values have no bits in F000; for example
            // "41" becomes 0x41 and then 0xF041.
            value |= 0xF000;
        }

        // char.ConvertFromUtf32 throws for surrogate code points and values above 10FFFF, so these
        // are filtered out first.
        if (value is >= 0xD800 and <= 0xDFFF or > 0x10FFFF)
        {
            return null;
        }

        // Code points above FFFF come back as a two-char surrogate pair string.
        return char.ConvertFromUtf32(value);
    }

    /// <summary>
    /// Null, a missing type or any unlisted value maps to a line break.
    /// </summary>
    internal static BreakKind MapBreakKind(string? type) => type switch
    {
        "column" => BreakKind.Column,
        "page" => BreakKind.Page,
        _ => BreakKind.Line,
    };

    /// <summary>
    /// Anything other than the three listed values, null included, means no clearing.
    /// </summary>
    internal static BreakClear MapBreakClear(string? clear) => clear switch
    {
        "left" => BreakClear.Left,
        "right" => BreakClear.Right,
        "all" => BreakClear.All,
        _ => BreakClear.None,
    };

    /// <summary>
    /// Only the exact string "indent" selects Indent; null and every other value fall back to
    /// Margin.
    /// </summary>
    internal static PositionalTabBase MapPositionalTabBase(string? value) =>
        value == "indent" ? PositionalTabBase.Indent : PositionalTabBase.Margin;

    /// <summary>
    /// Unlisted alignments, null included, are treated as left.
    /// </summary>
    internal static TabAlignment MapPositionalTabAlignment(string? value) => value switch
    {
        "center" => TabAlignment.Center,
        "right" => TabAlignment.Right,
        _ => TabAlignment.Left,
    };

    /// <summary>
    /// Unlisted leaders, null included, draw no leader.
    /// </summary>
    internal static TabLeader MapPositionalTabLeader(string? value) => value switch
    {
        "dot" => TabLeader.Dot,
        "hyphen" => TabLeader.Hyphen,
        "underscore" => TabLeader.Underscore,
        "middleDot" => TabLeader.MiddleDot,
        _ => TabLeader.None,
    };
}

/// <summary>Assembles parsed body blocks into sections and resolves their page geometry.</summary>
internal static class SectionAssembler
{
    /// <summary>
    /// Both returned lists grow together, so entry i of the second is the sectPr that closed
    /// section i; its last entry is null when the body has no sectPr.
    /// </summary>
    internal static (IReadOnlyList<SectionModel> Sections, IReadOnlyList<DocumentFormat.OpenXml.Wordprocessing.SectionProperties> BoundarySectionProperties)
        ParseSections(
            Body body,
            OpenXmlPart storyPart,
            List<Diagnostic> diagnostics,
            StyleResolver styleResolver,
            NumberingDefinitions numbering,
            IReadOnlySet<string> bookmarkNames,
            IReadOnlySet<string> pageRefTargets,
            DocumentProperties? documentProperties)
    {
        List<SectionModel> allSections = [];
        List<DocumentFormat.OpenXml.Wordprocessing.SectionProperties> boundarySectionProperties = [];
        // Collects the blocks of the section being built; it is copied into a SectionModel and
        // cleared at each paragraph-level sectPr.
        List<DocumentBlock> sectionBlocks = [];
        // The last body-level sectPr closes the final section and answers "what follows" for marks
        // that have no later mark.
        var pendingSectionProperties = body.Elements<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>().LastOrDefault();
        // Settings are read only when the story part is the main document part; otherwise null is
        // passed to SettingsReader.
        var settingsPart = storyPart as MainDocumentPart;
        var documentMirrorMargins = SettingsReader.ReadMirrorMargins(settingsPart);
        var documentGutterAtTop = SettingsReader.ReadGutterAtTop(settingsPart);
        var compatibilityMode = DocumentModel.ResolveCompatibilityMode(SettingsReader.ReadCompatibilityMode(settingsPart));
        var fields = new FieldReader(documentProperties);
        // One FieldReader is shared by every block, so a field may open in one paragraph and close
        // in a later one.
        var parsedBlocks = DocxParser.ParseBlockElements(body, "body", new ParseContext(storyPart, diagnostics, styleResolver, numbering, fields, null, bookmarkNames, pageRefTargets), null).ToArray();
        // Runs only after all blocks are parsed, so that only fields still open at the end of the
        // body are reported.
        fields.ReportUnclosedFields(diagnostics, "body");
        var parsedContents = new DocumentBlock[parsedBlocks.Length];
        for (var i = 0; i < parsedBlocks.Length; i++)
        {
            // A numbered bare mark paragraph before a continuous section drops its numbering before numbering is resolved.
            parsedContents[i] = parsedBlocks[i] is { SectionProperties: not null, Block: ParagraphModel { Properties.Numbering: not null } rejoined }
                && IsBareMarkContent(rejoined)
                && FollowingSectionStart(parsedBlocks, i, pendingSectionProperties) == SectionBreakType.Continuous
                    ? rejoined with { Properties = rejoined.Properties! with { Numbering = null } }
                    : parsedBlocks[i].Block;
        }

        // The resolved array is read with the same index as parsedBlocks below, so each result
        // lines up with its parsed block.
        var numberedContents = NumberingResolver.Apply(parsedContents, numbering, diagnostics);
        // These two slots hold absorbed-mark properties for one step: an absorbed mark closes its
        // own section at the same index, and the shift at the end of that step moves its
        // properties onto the next section built.
        ParagraphProperties? absorbedMarkProperties = null;
        ParagraphProperties? nextAbsorbedMarkProperties = null;
        for (var i = 0; i < parsedBlocks.Length; i++)
        {
            // Only the block content is replaced; the section properties and source path of the
            // parsed block are kept.
            var parsed = parsedBlocks[i] with { Block = numberedContents[i] };
            // Without earlier content, such as a mark that is the first body block, a mark is
            // never absorbed.
            var hasPrecedingContent = sectionBlocks.Count > 0 || allSections.Count > 0;
            // The bare test looks at the block as parsed, not at the numbered version.
            var isBareMark = parsed.SectionProperties is not null && parsedBlocks[i].Block is ParagraphModel markCandidate && IsBareMarkContent(markCandidate);
            var markColumnCount = SectionParser.SectionColumnCount(parsed.SectionProperties);
            var followingColumnCount = FollowingSectionColumnCount(parsedBlocks, i, pendingSectionProperties);
            // When the mark's section has more columns than the next one (for example 2 before 1),
            // the mark is absorbed unless KeepsMarkBeforeNarrowerSection keeps it; otherwise the
            // block before it decides.
            if (hasPrecedingContent
                && isBareMark
                && FollowingSectionStart(parsedBlocks, i, pendingSectionProperties) == SectionBreakType.Continuous
                && (markColumnCount > followingColumnCount
                    ? !KeepsMarkBeforeNarrowerSection(numberedContents, i, sectionBlocks)
                    : PrecedingBlockAcceptsMark(numberedContents, parsedBlocks, i, compatibilityMode)))
            {
                // The absorbed mark emits no line; its paragraph properties are handed to the section that follows.
                diagnostics.Add(new Diagnostic(
                    "section-mark-paragraph-absorbed",
                    DiagnosticSeverity.Info,
                    "An empty section-mark paragraph (w:pPr/w:sectPr) at a continuous seam was consumed for section geometry without emitting a zero-height rendered line, matching Word.",
                    parsed.SectionSourcePath));
                // The cast holds because isBareMark already required a ParagraphModel.
                nextAbsorbedMarkProperties = ((ParagraphModel)parsed.Block).Properties;
            }
            else
            {
                // A mark paragraph that stays is flagged as carrying the break, and a bare one is
                // also flagged as a section mark; other blocks pass through unchanged.
                sectionBlocks.Add(parsed is { SectionProperties: not null, Block: ParagraphModel markParagraph }
                    ? IsBareMarkContent(markParagraph)
                        ? markParagraph with { IsSectionMark = true, CarriesSectionBreak = true }
                        : markParagraph with { CarriesSectionBreak = true }
                    : parsed.Block);
            }

            if (parsed.SectionProperties is { } sectionProperties)
            {
                // The third argument tells the diagnosis whether this is the first section.
                SectionParser.DiagnoseUnsupportedSectionFeatures(sectionProperties, parsed.SectionSourcePath, allSections.Count == 0, diagnostics, documentMirrorMargins, documentGutterAtTop);
                // The spread makes a copy of the block list, which is required because the list is
                // cleared right after.
                allSections.Add(new SectionModel(SectionParser.ParsePageSetup(sectionProperties), FieldReferenceRewriter.MergeParagraphSpanningReferences([.. sectionBlocks], bookmarkNames))
                {
                    SourcePath = parsed.SectionSourcePath,
                    Start = SectionParser.MapSectionStart(sectionProperties),
                    AbsorbedMarkProperties = absorbedMarkProperties,
                });
                boundarySectionProperties.Add(sectionProperties);
                sectionBlocks.Clear();
                // This shift moves an absorbed mark's properties onto the next section created,
                // not onto the one this mark just closed.
                absorbedMarkProperties = nextAbsorbedMarkProperties;
                nextAbsorbedMarkProperties = null;
            }
        }

        // The body-level sectPr closes the last section; without one, a section is still added for trailing blocks or
        // when no section exists yet.
        if (sectionBlocks.Count > 0 || allSections.Count == 0 || pendingSectionProperties is not null)
        {
            // Without a body sectPr, the final section is reported against "body" and built from a
            // null sectPr.
            var sectionPropertiesSourcePath = pendingSectionProperties is null ? "body" : "body/sectPr";
            SectionParser.DiagnoseUnsupportedSectionFeatures(pendingSectionProperties, sectionPropertiesSourcePath, allSections.Count == 0, diagnostics, documentMirrorMargins, documentGutterAtTop);
            allSections.Add(new SectionModel(SectionParser.ParsePageSetup(pendingSectionProperties), FieldReferenceRewriter.MergeParagraphSpanningReferences([.. sectionBlocks], bookmarkNames))
            {
                SourcePath = sectionPropertiesSourcePath,
                Start = SectionParser.MapSectionStart(pendingSectionProperties),
                AbsorbedMarkProperties = absorbedMarkProperties,
            });
            boundarySectionProperties.Add(pendingSectionProperties);
        }

        // A section whose sectPr omits w:pgSz takes the most recently declared page size (the first declared one for
        // sections before it), in portrait orientation.
        (double Width, double Height)? establishedPageSize = null;
        // The first explicit pgSz seeds the sections before it; if no sectPr declares one, no size
        // is inherited at all.
        for (var i = 0; i < allSections.Count; i++)
            if (boundarySectionProperties[i]?.GetFirstChild<PageSize>() is not null)
            {
                establishedPageSize = (allSections[i].PageSetup.Width, allSections[i].PageSetup.Height);
                break;
            }

        if (establishedPageSize is { } established)
            for (var i = 0; i < allSections.Count; i++)
            {
                if (boundarySectionProperties[i]?.GetFirstChild<PageSize>() is not null)
                {
                    // A later explicit pgSz replaces the seed, in its own orientation, for the
                    // sections after it.
                    established = (allSections[i].PageSetup.Width, allSections[i].PageSetup.Height);
                    continue;
                }

                // The smaller side becomes the width, giving portrait; for example, an established
                // 842 x 595 becomes 595 x 842.
                var extent = (Math.Min(established.Width, established.Height), Math.Max(established.Width, established.Height));
                var setup = allSections[i].PageSetup;
                // The section is rewritten and reported only when its parsed size differs from the
                // inherited portrait size.
                if (setup.Width != extent.Item1 || setup.Height != extent.Item2)
                {
                    allSections[i] = allSections[i] with
                    {
                        PageSetup = setup with
                        {
                            Width = extent.Item1,
                            Height = extent.Item2,
                        },
                    };
                    diagnostics.Add(new Diagnostic(
                        "section-page-size-inherited",
                        DiagnosticSeverity.Info,
                        $"Section omits w:pgSz; inheriting the document's established page size in portrait ({extent.Item1:0.##}pt x {extent.Item2:0.##}pt) rather than the A4 application default, matching Word.",
                        allSections[i].SourcePath ?? "body"));
                }
            }

        // A continuous section that omits w:pgSz or w:pgMar takes that geometry from the section that follows it.
        for (var i = allSections.Count - 2; i >= 0; i--)
        {
            // Sections that start on a new page or column keep their own geometry.
            if (allSections[i].Start != SectionBreakType.Continuous)
            {
                continue;
            }

            var markProperties = boundarySectionProperties[i];
            var nextPageSetup = allSections[i + 1].PageSetup;
            var pageSetup = allSections[i].PageSetup;
            if (markProperties?.GetFirstChild<PageSize>() is null)
            {
                pageSetup = pageSetup with
                {
                    Width = nextPageSetup.Width,
                    Height = nextPageSetup.Height,
                };
            }

            if (markProperties?.GetFirstChild<PageMargin>() is null)
            {
                pageSetup = pageSetup with
                {
                    MarginLeft = nextPageSetup.MarginLeft,
                    MarginTop = nextPageSetup.MarginTop,
                    MarginRight = nextPageSetup.MarginRight,
                    MarginBottom = nextPageSetup.MarginBottom,
                    HeaderDistance = nextPageSetup.HeaderDistance,
                    FooterDistance = nextPageSetup.FooterDistance,
                    GutterPoints = nextPageSetup.GutterPoints,
                };
            }

            // Each with expression builds a new record, so an unchanged reference means nothing
            // was missing and nothing needs to be replaced.
            if (!ReferenceEquals(pageSetup, allSections[i].PageSetup))
            {
                allSections[i] = allSections[i] with { PageSetup = pageSetup };
            }
        }

        return (allSections, boundarySectionProperties);
    }

    /// <summary>A section-end mark paragraph is a "bare mark" when every inline is a field end, so it shows no content of its own.</summary>
    internal static bool IsBareMarkContent(ParagraphModel paragraph) => paragraph.Inlines.All(static inline => inline is FieldEndModel);

    /// <summary>The start mode of the section a mark terminates: the next mark in document order, else the body-level sectPr.</summary>
    private static SectionBreakType FollowingSectionStart(DocxParser.ParsedBlock[] parsedBlocks, int index, DocumentFormat.OpenXml.Wordprocessing.SectionProperties? bodySectionProperties)
    {
        // The first later block that carries a sectPr is the mark that closes the next section, so
        // its start mode belongs to that section.
        for (var j = index + 1; j < parsedBlocks.Length; j++)
            if (parsedBlocks[j].SectionProperties is { } sectionProperties)
            {
                return SectionParser.MapSectionStart(sectionProperties);
            }

        return SectionParser.MapSectionStart(bodySectionProperties);
    }

    /// <summary>The column count of the section a mark terminates: the next mark in document order, else the body-level sectPr.</summary>
    private static int FollowingSectionColumnCount(DocxParser.ParsedBlock[] parsedBlocks, int index, DocumentFormat.OpenXml.Wordprocessing.SectionProperties? bodySectionProperties)
    {
        // Same lookup as FollowingSectionStart, but reading the column count.
        for (var j = index + 1; j < parsedBlocks.Length; j++)
            if (parsedBlocks[j].SectionProperties is { } sectionProperties)
            {
                return SectionParser.SectionColumnCount(sectionProperties);
            }

        return SectionParser.SectionColumnCount(bodySectionProperties);
    }

    /// <summary>A mark is absorbed behind a visible paragraph, or behind a table in compatibility modes before 15; never right after another section mark.</summary>
    private static bool PrecedingBlockAcceptsMark(IReadOnlyList<DocumentBlock> blocks, DocxParser.ParsedBlock[] parsedBlocks, int index, int compatibilityMode)
    {
        var previous = index - 1;
        // A mark that is the first block, or that comes right after another section-mark block, is
        // never absorbed.
        if (previous < 0 || parsedBlocks[previous].SectionProperties is not null)
        {
            return false;
        }

        // Hidden paragraphs and block types other than paragraphs and tables refuse the mark.
        return blocks[previous] switch
        {
            ParagraphModel paragraph => !ParagraphModelPredicates.IsFullyHidden(paragraph),
            TableModel => compatibilityMode < 15,
            _ => false,
        };
    }

    /// <summary>A mark before a section with fewer columns stays in place when its section has ink, the next block is not blank, and its content holds no column break unless it opens with a blank paragraph without one.</summary>
    private static bool KeepsMarkBeforeNarrowerSection(IReadOnlyList<DocumentBlock> blocks, int index, IReadOnlyList<DocumentBlock> sectionBlocks) =>
        !AllRenderNoInk(sectionBlocks)
        && !NextBlockIsBlankParagraph(blocks, index)
        && (!ContainsColumnBreak(sectionBlocks) || StartsWithBlankParagraphWithoutColumnBreak(sectionBlocks));

    /// <summary>
    /// Only the first block is checked; an empty list, or a first block that is not a blank
    /// paragraph, gives false.
    /// </summary>
    private static bool StartsWithBlankParagraphWithoutColumnBreak(IReadOnlyList<DocumentBlock>? blocks)
    {
        if (blocks is { Count: >= 1 } && blocks[0] is ParagraphModel paragraph && IsBlankParagraph(paragraph))
        {
            return !paragraph.Inlines.Any(static inline => inline is Break { Kind: BreakKind.Column });
        }

        return false;
    }

    /// <summary>
    /// Only top-level paragraph inlines are searched, so a column break inside a table is not
    /// found.
    /// </summary>
    private static bool ContainsColumnBreak(IReadOnlyList<DocumentBlock> blocks) =>
        blocks.Any(static block => block is ParagraphModel paragraph
            && paragraph.Inlines.Any(static inline => inline is Break { Kind: BreakKind.Column }));

    /// <summary>
    /// Looks at the body block right after the mark, not at the current section's blocks.
    /// </summary>
    private static bool NextBlockIsBlankParagraph(IReadOnlyList<DocumentBlock> blocks, int index) =>
        index + 1 < blocks.Count && blocks[index + 1] is ParagraphModel next && IsBlankParagraph(next);

    /// <summary>
    /// An empty list gives true, and any block that is not a paragraph, such as a table, makes the
    /// result false.
    /// </summary>
    private static bool AllRenderNoInk(IReadOnlyList<DocumentBlock> blocks) =>
        blocks.All(static block => block is ParagraphModel paragraph && ParagraphModelPredicates.RendersNoInk(paragraph));

    /// <summary>True when every inline is an anchor, break, tab, soft hyphen, or whitespace-only text.</summary>
    private static bool IsBlankParagraph(ParagraphModel paragraph) =>
        paragraph.Inlines.All(static inline => inline switch
        {
            FloatingAnchor => true,
            TextRun run => string.IsNullOrWhiteSpace(run.Text),
            Break or Tab or SoftHyphen => true,
            _ => false,
        });
}
