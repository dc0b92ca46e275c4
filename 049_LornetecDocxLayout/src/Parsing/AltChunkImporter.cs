using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Imports the block content of a WordprocessingML <c>w:altChunk</c> embedded part — the Word 2007+
/// "insert content from file" construct through which a WordprocessingML document is spliced into its
/// host story at the anchor's body position.
///
/// The chunk's package travels as an <see cref="AlternativeFormatImportPart"/> related to the host story
/// part; that package is repaired and re-opened here, and its body is parsed with the chunk's own theme,
/// styles and numbering. The parse is bounded by a maximum altChunk nesting depth.
///
/// A chunk with an unresolvable relationship, an unsupported content type, no body, or a package that
/// cannot be opened is reported as a diagnostic and yields no blocks, so the surrounding document parses
/// normally.
/// </summary>
internal static class AltChunkImporter
{
    /// <summary>Maximum altChunk-within-altChunk nesting followed before the chunk is dropped; bounds a
    /// self-referential or mutually recursive chunk so a crafted document cannot force unbounded re-entry, while
    /// any real host's handful of chunks stays well below it.</summary>
    internal const int MaxAltChunkDepth = 8;

    /// <summary>The WordprocessingML content types an altChunk may carry (the OOXML word-processing
    /// formats).</summary>
    internal static bool IsWordprocessingMlChunk(string contentType) => contentType is
        "application/vnd.openxmlformats-officedocument.wordprocessingml.document"
        or "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml"
        or "application/vnd.ms-word.document.macroEnabled.main+xml";

    /// <summary>
    /// Parses an altChunk's import part into body blocks, in document order. Returns an empty sequence, with a
    /// diagnostic, when the nesting depth bound is reached, the relationship is missing, the content type is
    /// unsupported, the chunk carries no body, or the package cannot be opened.
    /// </summary>
    internal static IReadOnlyList<DocxParser.ParsedBlock> ParseAltChunk(
        AltChunk altChunk, string sourcePath, ParseContext ctx, int altChunkDepth)
    {
        // Diagnostics are shared with the host context, so every warning raised while importing
        // the chunk, nested chunks included, lands in the host's list.
        var diagnostics = ctx.Diagnostics;
        var relationshipId = altChunk.Id?.Value;
        var owningPart = ctx.StoryPart;
        // The depth check runs before anything else, so a chain that re-enters itself is cut off
        // at the eighth level even when every relationship would resolve. Nested chunks arrive
        // here with the depth raised by one for each level.
        if (altChunkDepth >= MaxAltChunkDepth)
        {
            diagnostics.Add(new Diagnostic("alt-chunk-depth-exceeded", DiagnosticSeverity.Warning,
                $"A w:altChunk import chain exceeded the maximum nesting depth of {MaxAltChunkDepth}; the chunk was dropped.",
                sourcePath));
            return Array.Empty<DocxParser.ParsedBlock>();
        }
        // An absent attribute and an empty r:id are treated alike; there is nothing to look up in
        // either case.
        if (string.IsNullOrEmpty(relationshipId))
        {
            diagnostics.Add(new Diagnostic("alt-chunk-unresolved", DiagnosticSeverity.Warning,
                "A w:altChunk carried no r:id and was dropped.", sourcePath));
            return Array.Empty<DocxParser.ParsedBlock>();
        }
        // The relationship is scoped to the story part that holds the anchor, so without that part
        // the id cannot be resolved against anything.
        if (owningPart is null)
        {
            diagnostics.Add(new Diagnostic("alt-chunk-unresolved", DiagnosticSeverity.Warning,
                $"A w:altChunk (r:id='{relationshipId}') had no owning story part to resolve against and was dropped.",
                sourcePath));
            return Array.Empty<DocxParser.ParsedBlock>();
        }

        // The lookup is confined to the owning part's own relationships. An id that exists only on
        // another part fails the cast below and is reported as unresolved.
        var importPart = owningPart.Parts
            .FirstOrDefault(part => part.RelationshipId == relationshipId)
            .OpenXmlPart as AlternativeFormatImportPart;
        if (importPart is null)
        {
            diagnostics.Add(new Diagnostic("alt-chunk-unresolved", DiagnosticSeverity.Warning,
                $"w:altChunk relationship '{relationshipId}' did not resolve to an AlternativeFormatImportPart; the chunk was dropped.",
                sourcePath));
            return Array.Empty<DocxParser.ParsedBlock>();
        }
        // Only WordprocessingML is spliced. Other import formats such as HTML or RTF are refused
        // here, before any stream is opened.
        if (!IsWordprocessingMlChunk(importPart.ContentType))
        {
            diagnostics.Add(new Diagnostic("alt-chunk-content-type-unsupported", DiagnosticSeverity.Warning,
                $"w:altChunk content type '{importPart.ContentType}' is not WordprocessingML and cannot be imported; the chunk was dropped.",
                sourcePath));
            return Array.Empty<DocxParser.ParsedBlock>();
        }

        try
        {
            // Stream ownership stays with this method; the using block below disposes it even when
            // the repair or the open throws.
            var stream = importPart.GetStream(FileMode.Open, FileAccess.Read);
            using (stream)
            {
                // The raw chunk bytes pass through PackageRepair before the SDK sees them, because
                // WordprocessingDocument.Open would reject a package that repair can fix.
                using var repaired = PackageRepair.Repair(stream);
                using var chunkDocument = WordprocessingDocument.Open(repaired, false);
                var chunkMain = chunkDocument.MainDocumentPart;
                var chunkBody = chunkMain?.Document?.Body;
                if (chunkMain is null || chunkBody is null)
                {
                    diagnostics.Add(new Diagnostic("alt-chunk-empty", DiagnosticSeverity.Info,
                        $"The WordprocessingML w:altChunk (r:id='{relationshipId}') had no document body; nothing was imported.",
                        sourcePath));
                    return Array.Empty<DocxParser.ParsedBlock>();
                }

                // Theme, numbering and styles all come from the chunk's own parts, never the
                // host's, so the chunk's styles keep the look they had in the source document.
                var chunkTheme = ThemeFonts.From(chunkMain.ThemePart, chunkMain.DocumentSettingsPart?.Settings);
                var chunkColorTheme = ThemeColors.From(chunkMain.ThemePart, chunkMain.DocumentSettingsPart?.Settings);
                var chunkNumbering = NumberingParser.Parse(
                    chunkMain.NumberingDefinitionsPart?.Numbering, chunkMain.StyleDefinitionsPart?.Styles,
                    chunkTheme, chunkColorTheme, chunkMain.NumberingDefinitionsPart, diagnostics);
                // OpenType features are the one setting inherited from the host. This keeps font
                // shaping consistent across the spliced content.
                var chunkStyles = new StyleResolver(
                    chunkMain.StyleDefinitionsPart?.Styles, chunkTheme, chunkColorTheme, ctx.StyleResolver.OpenTypeFeatures);
                var properties = DocumentProperties.Read(chunkDocument);
                // The host context is copied and only its story-scoped members are replaced. The
                // new story part makes nested altChunks resolve against the chunk's package. The
                // new field reader stops fields half-open in the host from bleeding into the
                // chunk. Clearing the note id matters because a chunk body is not inside a
                // footnote or endnote.
                var chunkContext = ctx with
                {
                    StoryPart = chunkMain,
                    StyleResolver = chunkStyles,
                    Numbering = chunkNumbering,
                    FieldReader = new FieldReader(properties, insideTocFieldResult: false, storyUpdatesFieldsOnLayout: ctx.FieldReader.StoryUpdatesFieldsOnLayout),
                    CurrentNoteId = null,
                };

                // ToArray forces the parse while chunkDocument is still open; a lazy sequence
                // would otherwise read parts after disposal.
                var blocks = DocxParser.ParseBlockElements(
                    chunkBody, sourcePath, chunkContext, tableStyle: null, altChunkDepth + 1).ToArray();
                // Unclosed fields are reported per chunk, since the chunk's field reader ends here
                // and is never seen by the host.
                chunkContext.FieldReader.ReportUnclosedFields(diagnostics, sourcePath);
                // When the chunk has no numbering definitions, the blocks are left untouched, and
                // any numbering reference they carry is kept.
                if (!chunkNumbering.IsEmpty)
                {
                    // Resolve list labels against the chunk's own numbering, then drop the references so the
                    // host's numbering does not renumber the spliced blocks.
                    var resolved = NumberingResolver.Apply([.. blocks.Select(block => block.Block)], chunkNumbering, diagnostics);
                    // Apply returns one block per input block, in the same order, so index i of
                    // resolved corresponds to blocks[i].
                    for (var index = 0; index < blocks.Length; index++)
                    {
                        blocks[index] = blocks[index] with { Block = AdoptChunkBlock(resolved[index]) };
                    }
                }
                return blocks;
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or FileFormatException
            or OpenXmlPackageException or System.IO.IOException or System.Xml.XmlException)
        {
            // Package parts are decoded lazily, so an unreadable chunk package surfaces here rather than at the
            // part lookup; the chunk is dropped with a diagnostic rather than aborting the host document.
            diagnostics.Add(new Diagnostic("alt-chunk-open-failed", DiagnosticSeverity.Warning,
                $"The WordprocessingML w:altChunk (r:id='{relationshipId}') could not be opened ({ex.GetType().Name}); the chunk was dropped.",
                sourcePath));
            // An empty result leaves the host parse running as though the anchor were absent.
            return Array.Empty<DocxParser.ParsedBlock>();
        }
    }

    /// <summary>
    /// Removes the numbering reference from a resolved chunk paragraph; a table has the same applied to
    /// every block of every cell. Any other block is returned unchanged.
    /// </summary>
    private static DocumentBlock AdoptChunkBlock(DocumentBlock block) => block switch
    {
        ParagraphModel paragraph when paragraph.Properties.Numbering is not null => paragraph with
        {
            Properties = paragraph.Properties with { Numbering = null },
        },
        TableModel table => table with
        {
            Rows = [.. table.Rows.Select(row => row with
            {
                Cells = [.. row.Cells.Select(cell => cell with
                {
                    Blocks = [.. cell.Blocks.Select(AdoptChunkBlock)],
                })],
            })],
        },
        _ => block,
    };
}
