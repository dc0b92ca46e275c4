/*
 * Turns a DOCX package into a DocumentModel for layout. Parse opens the file or stream read-only
 * after passing it through PackageRepair. ParseOpened then reads the shared resources first,
 * because every later step takes them as arguments: theme fonts and colours, numbering, font
 * tables, styles, bookmark targets and settings. Next the body is split into sections, each header
 * or footer part is parsed once per source path and cached, and footnotes and then endnotes are
 * numbered across those sections before endnote content is appended. ParseBlockElements is the one
 * lazy walker shared by body, header, footer, note and nested block content, and one diagnostics
 * list collects issues from every step.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Holds no fields: each call opens its own package and builds its own diagnostics list, so one
/// instance can serve several parses.
/// </summary>
public sealed class DocxParser
{
    /// <summary>
    /// Validation runs before any package work: a null, empty or whitespace path throws
    /// ArgumentException, and a missing file throws FileNotFoundException carrying the path. Only
    /// the file name, not its directory, becomes the model's name; for example, a path ending in
    /// "reports/q1.docx" yields "q1.docx".
    /// </summary>
    public DocumentModel Parse(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("The DOCX file was not found.", path);
        }

        // The package is opened from PackageRepair's result, not from the original path, and the
        // false argument opens it read-only. The using declarations dispose in reverse order when
        // the method returns, so the document is disposed before the repaired stream.
        using var repaired = PackageRepair.Repair(path);
        using var document = WordprocessingDocument.Open(repaired, false);
        return ParseOpened(document, Path.GetFileName(path));
    }

    /// <summary>
    /// Runs the same pipeline for a stream supplied by the caller. The stream is only handed to
    /// PackageRepair, and because a stream has no file name the model gets the fixed name
    /// "stream.docx".
    /// </summary>
    public DocumentModel Parse(Stream stream)
    {
        ArgumentNullException.ThrowIfNull(stream);
        using var repaired = PackageRepair.Repair(stream);
        using var document = WordprocessingDocument.Open(repaired, false);
        return ParseOpened(document, "stream.docx");
    }

    /// <summary>
    /// Builds the model in a fixed order: resources that later steps consume come first, then body
    /// sections, header and footer resolution, footnote numbering, endnote numbering and endnote
    /// splicing. A package without a main part leaves mainPart null, and the null-propagated values
    /// below are passed on to the readers as they are.
    /// </summary>
    private static DocumentModel ParseOpened(WordprocessingDocument document, string fileName)
    {
        // Every step shares this one list, so diagnostics appear in the order the steps run.
        var diagnostics = new List<Diagnostic>();
        var mainPart = document.MainDocumentPart;
        // Returns either the lone body, a merged copy of several sibling bodies, or null. Null is
        // checked only after all resources are read, so even the model for a missing body gets its
        // styles, numbering and settings.
        var body = ResolveMainBody(mainPart?.Document, diagnostics);
        var themeFonts = ThemeFonts.From(
            mainPart?.ThemePart,
            mainPart?.DocumentSettingsPart?.Settings);
        var themeColors = ThemeColors.From(
            mainPart?.ThemePart,
            mainPart?.DocumentSettingsPart?.Settings);
        // Numbering parsing takes the theme fonts and colours read just above, so those reads must
        // come first.
        var numbering = NumberingParser.Parse(
            mainPart?.NumberingDefinitionsPart?.Numbering,
            mainPart?.StyleDefinitionsPart?.Styles,
            themeFonts,
            themeColors,
            mainPart?.NumberingDefinitionsPart,
            diagnostics);
        var fontAltNames = FontTableReader.ReadAltNames(mainPart?.FontTablePart?.Fonts);
        var fontTraits = FontTableReader.ReadDescriptors(mainPart?.FontTablePart?.Fonts);
        var embeddedFonts = EmbeddedFontLoader.Load(
            mainPart?.FontTablePart,
            SettingsReader.ReadEmbedTrueTypeFonts(mainPart));
        // Two values are kept here. The raw settings flag goes onto the model as
        // EnableOpenTypeFeatures, while the StyleResolver uses the value resolved against the
        // compatibility mode.
        var settingsOpenTypeFeatures = SettingsReader.ReadEnableOpenTypeFeatures(mainPart);
        var enableOpenTypeFeatures = DocumentModel.ResolveOpenTypeFeatures(
            settingsOpenTypeFeatures,
            DocumentModel.ResolveCompatibilityMode(SettingsReader.ReadCompatibilityMode(mainPart)));
        var styleResolver = new StyleResolver(
            mainPart?.StyleDefinitionsPart?.Styles,
            themeFonts,
            themeColors,
            enableOpenTypeFeatures);
        // Bookmark names are collected from the whole main part before any story is parsed, and
        // the page-reference targets are derived from them. Both sets are then passed to every
        // body, header, footer and note parse.
        var crossReferenceTargets = CrossReferenceCollector.CollectBookmarkNames(mainPart);
        var pageReferenceTargets = CrossReferenceCollector.CollectPageRefTargets(
            mainPart,
            crossReferenceTargets);
        var documentProperties = DocumentProperties.Read(document);

        // With no body, the result has a single section using PageSetup.DefaultPage and no blocks.
        // Settings are still read, but the footnote and endnote members, their separators and
        // their properties are left unset.
        if (body is null)
        {
            diagnostics.Add(new Diagnostic(
                "document-body-missing",
                DiagnosticSeverity.Error,
                "The DOCX package does not contain a main document body.",
                string.Empty));
            return new DocumentModel(
                fileName,
                [new SectionModel(PageSetup.DefaultPage, [])],
                diagnostics)
            { DefaultRun = styleResolver.DefaultRun,
                LineNumberRun = styleResolver.ResolveLineNumberRun(),
                DefaultTabStop = SettingsReader.ReadDefaultTabStop(mainPart),
                CompatibilityMode = SettingsReader.ReadCompatibilityMode(mainPart),
                EnableOpenTypeFeatures = settingsOpenTypeFeatures,
                Numbering = numbering,
                FontAltNames = fontAltNames,
                FontDescriptors = fontTraits,
                EmbeddedFonts = embeddedFonts,
                DefaultBodyParagraph = ParagraphParser.BuildDefaultBodyParagraph(styleResolver),
                EvenAndOddHeaders = SettingsReader.ReadEvenAndOddHeaders(mainPart),
                BordersDoNotSurroundHeader = SettingsReader.ReadBordersDoNotSurroundHeader(mainPart),
                BordersDoNotSurroundFooter = SettingsReader.ReadBordersDoNotSurroundFooter(mainPart),
                Hyphenation = SettingsReader.ReadHyphenationOptions(mainPart),
                TableCompat = SettingsReader.ReadTableCompatibilityOptions(mainPart),
                DoNotUseHtmlParagraphAutoSpacing = SettingsReader.ReadDoNotUseHtmlParagraphAutoSpacing(mainPart),
                DoNotExpandShiftReturn = SettingsReader.ReadDoNotExpandShiftReturn(mainPart),
                WordPerfectJustification = SettingsReader.ReadWordPerfectJustification(mainPart),
                UseEastAsianLayout = SettingsReader.ReadUseEastAsianLayout(mainPart),
                BalanceSingleByteDoubleByteWidth = SettingsReader.ReadBalanceSingleByteDoubleByteWidth(mainPart),
                NoColumnBalance = SettingsReader.ReadNoColumnBalance(mainPart),
                AdjustLineHeightInTable = SettingsReader.ReadAdjustLineHeightInTable(mainPart),
                EastAsianDefaultContext = SettingsReader.ReadEastAsianDefaultContext(mainPart),
                CompressPunctuationSpacing = SettingsReader.ReadCompressPunctuationSpacing(mainPart),
                EastAsianDefaultFont = SettingsReader.ReadEastAsianDefaultFont(mainPart),
                EastAsianDefaultFontIsLatinThemeReference =
                    SettingsReader.ReadEastAsianDefaultFontIsLatinThemeReference(mainPart),
                Math = SettingsReader.ReadMathProperties(mainPart),
                PageBackground = PageBackgroundReader.Read(mainPart, themeColors, diagnostics) };
        }

        // Returns the section-properties elements along with the sections. Those elements drive
        // header and footer resolution and the per-section note number formats below.
        var (sections, sectionProperties) = SectionAssembler.ParseSections(
            body, mainPart, diagnostics, styleResolver, numbering, crossReferenceTargets,
            pageReferenceTargets, documentProperties);
        // An ordinal-keyed cache, so a header or footer part used by several sections is parsed
        // once and all of them share one block list.
        var headerFooterBodies = new Dictionary<string, IReadOnlyList<DocumentBlock>>(StringComparer.Ordinal);

        // Passed to HeaderFooterResolver as the parse callback. The lookup uses sourcePath alone,
        // so a second request for the same path returns the first result and ignores its root
        // argument.
        IReadOnlyList<DocumentBlock> resolveHeaderFooterBody(
            OpenXmlPartRootElement root, string sourcePath)
        {
            if (!headerFooterBodies.TryGetValue(sourcePath, out var blocks))
            {
                blocks = ParseHeaderFooterBody(root, sourcePath, diagnostics, styleResolver, numbering,
                    crossReferenceTargets, pageReferenceTargets, documentProperties);
                headerFooterBodies[sourcePath] = blocks;
            }

            return blocks;
        }

        var headerFooterSections = HeaderFooterResolver.Resolve(sections, sectionProperties, mainPart, diagnostics,
            resolveHeaderFooterBody);
        var footnotes = ParseFootnotes(mainPart, diagnostics, styleResolver, numbering, crossReferenceTargets,
            pageReferenceTargets, documentProperties);
        var footnoteSeparator = footnotes.Separator;
        var footnoteProperties = SettingsReader.ReadFootnoteProperties(mainPart, sectionProperties, diagnostics);
        // The same NoteNumberer pass runs twice: here for footnotes with false and the
        // "footnote-missing-content" code, and below for endnotes with true. This pass takes the
        // sections produced after header and footer resolution.
        var footnoteNumbered = NoteNumberer.Number(headerFooterSections, footnotes.Notes,
            footnoteProperties, SettingsReader.ReadPerSectionFootnoteNumberFormats(sectionProperties, diagnostics),
            diagnostics, false, "footnote-missing-content");
        var endnotes = ParseEndnotes(mainPart, diagnostics, styleResolver, numbering,
            crossReferenceTargets, pageReferenceTargets, documentProperties);
        var endnoteProperties = SettingsReader.ReadEndnoteProperties(mainPart, sectionProperties, diagnostics);
        // Endnote numbering takes footnoteNumbered.Sections, so it works on the output of the
        // footnote pass. Swapping the two calls would number endnotes against sections that lack
        // the footnote results.
        var endnoteNumbered = NoteNumberer.Number(footnoteNumbered.Sections, endnotes.Notes,
            endnoteProperties,
            SettingsReader.ReadPerSectionEndnoteNumberFormats(sectionProperties, diagnostics),
            diagnostics, true, "endnote-missing-content");
        (sections, var endnoteSeparatorSplicedIntoBody) = EndnoteContentSplicer.AppendEndnoteContent(
            endnoteNumbered.Sections, endnoteNumbered.Notes, endnoteNumbered.OrderedIds, endnotes.Separator);
        var endnoteSeparator = endnotes.Separator;

        // This initialiser repeats the settings list of the missing-body branch, so a new setting
        // has to be added to both. Only this branch fills the note members.
        var result = new DocumentModel(fileName, sections, diagnostics)
        { DefaultRun = styleResolver.DefaultRun,
            LineNumberRun = styleResolver.ResolveLineNumberRun(),
            DefaultTabStop = SettingsReader.ReadDefaultTabStop(mainPart),
            CompatibilityMode = SettingsReader.ReadCompatibilityMode(mainPart),
            EnableOpenTypeFeatures = settingsOpenTypeFeatures,
            Numbering = numbering,
            FontAltNames = fontAltNames,
            FontDescriptors = fontTraits,
            EmbeddedFonts = embeddedFonts,
            DefaultBodyParagraph = ParagraphParser.BuildDefaultBodyParagraph(styleResolver),
            EvenAndOddHeaders = SettingsReader.ReadEvenAndOddHeaders(mainPart),
            BordersDoNotSurroundHeader = SettingsReader.ReadBordersDoNotSurroundHeader(mainPart),
            BordersDoNotSurroundFooter = SettingsReader.ReadBordersDoNotSurroundFooter(mainPart),
            Hyphenation = SettingsReader.ReadHyphenationOptions(mainPart),
            TableCompat = SettingsReader.ReadTableCompatibilityOptions(mainPart),
            DoNotUseHtmlParagraphAutoSpacing = SettingsReader.ReadDoNotUseHtmlParagraphAutoSpacing(mainPart),
            DoNotExpandShiftReturn = SettingsReader.ReadDoNotExpandShiftReturn(mainPart),
            WordPerfectJustification = SettingsReader.ReadWordPerfectJustification(mainPart),
            UseEastAsianLayout = SettingsReader.ReadUseEastAsianLayout(mainPart),
            BalanceSingleByteDoubleByteWidth = SettingsReader.ReadBalanceSingleByteDoubleByteWidth(mainPart),
            NoColumnBalance = SettingsReader.ReadNoColumnBalance(mainPart),
            AdjustLineHeightInTable = SettingsReader.ReadAdjustLineHeightInTable(mainPart),
            EastAsianDefaultContext = SettingsReader.ReadEastAsianDefaultContext(mainPart),
            CompressPunctuationSpacing = SettingsReader.ReadCompressPunctuationSpacing(mainPart),
            EastAsianDefaultFont = SettingsReader.ReadEastAsianDefaultFont(mainPart),
            EastAsianDefaultFontIsLatinThemeReference = SettingsReader.ReadEastAsianDefaultFontIsLatinThemeReference(mainPart),
            Math = SettingsReader.ReadMathProperties(mainPart),
            Footnotes = footnoteNumbered.Notes,
            FootnoteSeparator = footnoteSeparator,
            FootnoteProperties = footnoteProperties,
            Endnotes = endnoteNumbered.Notes,
            EndnoteSeparator = endnoteSeparator,
            EndnoteSeparatorSplicedIntoBody = endnoteSeparatorSplicedIntoBody,
            EndnoteProperties = endnoteProperties,
            PageBackground = PageBackgroundReader.Read(mainPart, themeColors, diagnostics) };
        return result;
    }

    /// <summary>
    /// Returns the document-root <c>w:body</c> content to lay out. When malformed input exposes several
    /// sibling bodies, their contents are concatenated in document order into a new body, and the final
    /// body's <c>w:sectPr</c> supplies the sections; <c>sectPr</c> elements of non-final bodies are dropped
    /// with a diagnostic. Returns the lone body unchanged when there is none or only one.
    /// </summary>
    internal static Body? ResolveMainBody(Document? document, List<Diagnostic> diagnostics)
    {
        var body = document?.Body;
        // Handles a null document, a missing body and the usual single body without allocating
        // anything; a single body comes back as the same instance.
        if (body?.NextSibling<Body>() is null)
        {
            return body;
        }

        // Reaching this point means a Body exists and has a Body sibling, so document is non-null
        // here.
        var siblings = document!.Elements<Body>().ToArray();
        var merged = new Body();
        var droppedSectionProperties = 0;
        for (var index = 0; index < siblings.Length; index++)
        {
            var isLast = index == siblings.Length - 1;
            // Children are deep-cloned into the new body, which leaves the source tree unchanged.
            // For example, three bodies that each end in a sectPr give a merged body holding only
            // the last sectPr, with a dropped count of 2.
            foreach (var child in siblings[index].ChildElements)
            {
                if (!isLast && child is SectionProperties)
                {
                    droppedSectionProperties++;
                    continue;
                }

                merged.AppendChild(child.CloneNode(true));
            }
        }

        // The Info diagnostic is added for every merge, while the Warning that follows is added
        // only when at least one sectPr was dropped.
        diagnostics.Add(new Diagnostic(
            "parse-multiple-bodies",
            DiagnosticSeverity.Info,
            $"The main document has {siblings.Length} sibling w:body elements; their content was concatenated in "
                + "document order and the final section properties taken from the last body.",
            string.Empty));
        if (droppedSectionProperties > 0)
        {
            diagnostics.Add(new Diagnostic(
                "parse-multiple-bodies-sectpr-dropped",
                DiagnosticSeverity.Warning,
                $"{droppedSectionProperties} body-level w:sectPr element(s) in a non-final w:body were dropped "
                    + "(Word's treatment of them is unmeasured).",
                string.Empty));
        }

        return merged;
    }

    /// <summary>
    /// Parses a header/footer part into blocks, reporting any field code left open past the part's
    /// last paragraph, dropping unsupported note references and applying list numbering.
    /// </summary>
    private static IReadOnlyList<DocumentBlock> ParseHeaderFooterBody(
        OpenXmlPartRootElement root,
        string sourcePath,
        List<Diagnostic> diagnostics,
        StyleResolver styleResolver,
        NumberingDefinitions numbering,
        IReadOnlySet<string> noteStoryRelationshipIds,
        IReadOnlySet<string> noteStoryBookmarkNames,
        DocumentProperties documentProperties)
    {
        // A null root yields an empty block list instead of throwing.
        if (root is null)
        {
            return [];
        }

        // A new FieldReader is made for each part, so a field left open in one header cannot carry
        // into another part. Its flag arguments differ from the note reader's.
        var fields = new FieldReader(documentProperties, false, true);
        // The context gets the part's own OpenXmlPart and a null note id, because header and
        // footer content belongs to no note.
        var blocks = ParseBlockElements(
            root,
            sourcePath,
            new ParseContext(
                root.OpenXmlPart,
                diagnostics,
                styleResolver,
                numbering,
                fields,
                null,
                noteStoryRelationshipIds,
                noteStoryBookmarkNames))
            .Select(static parsedBlock => parsedBlock.Block)
            .ToArray();
        // The ToArray above forces the lazy walk, so the reader has seen every field before
        // unclosed ones are reported. Reporting before enumeration would find nothing read yet.
        fields.ReportUnclosedFields(diagnostics, sourcePath);
        // The calls run inside out: references that span paragraphs are merged first, then
        // unsupported note references are dropped, and numbering is applied last. Note content
        // skips the dropping step.
        return NumberingResolver.Apply(
            NoteReferenceDropper.DropUnsupportedNoteReferences(
                FieldReferenceRewriter.MergeParagraphSpanningReferences(blocks, noteStoryRelationshipIds),
                diagnostics),
            numbering,
            diagnostics);
    }

    /// <summary>
    /// Parses the footnotes part of <paramref name="mainPart"/> into its notes and separator blocks.
    /// </summary>
    private static (IReadOnlyDictionary<int, NoteModel> Notes, IReadOnlyList<DocumentBlock> Separator) ParseFootnotes(
        MainDocumentPart? mainPart,
        List<Diagnostic> diagnostics,
        StyleResolver styleResolver,
        NumberingDefinitions numbering,
        IReadOnlySet<string> noteStoryRelationshipIds,
        IReadOnlySet<string> noteStoryBookmarkNames,
        DocumentProperties documentProperties)
    {
        // When there is no footnotes part, part is null and NoteStoryLoader receives null. The
        // lambda captures part, so each note is parsed with the footnotes part as its context
        // part.
        var part = mainPart?.FootnotesPart;
        return NoteStoryLoader.Load(part?.Footnotes, "footnotes", "footnote",
            (note, path, noteId) => ParseNoteContent(note, path, noteId, part, diagnostics,
                styleResolver, numbering, noteStoryRelationshipIds, noteStoryBookmarkNames, documentProperties));
    }

    /// <summary>
    /// Parses the endnotes part of <paramref name="mainPart"/> into its notes and separator blocks.
    /// </summary>
    private static (IReadOnlyDictionary<int, NoteModel> Notes, IReadOnlyList<DocumentBlock> Separator) ParseEndnotes(
        MainDocumentPart? mainPart,
        List<Diagnostic> diagnostics,
        StyleResolver styleResolver,
        NumberingDefinitions numbering,
        IReadOnlySet<string> noteStoryRelationshipIds,
        IReadOnlySet<string> noteStoryBookmarkNames,
        DocumentProperties documentProperties)
    {
        // Mirrors ParseFootnotes for the endnotes part, with the endnote labels and the endnotes
        // part as each note's context part.
        var part = mainPart?.EndnotesPart;
        return NoteStoryLoader.Load(part?.Endnotes, "endnotes", "endnote",
            (note, path, noteId) => ParseNoteContent(note, path, noteId, part, diagnostics,
                styleResolver, numbering, noteStoryRelationshipIds, noteStoryBookmarkNames, documentProperties));
    }

    /// <summary>
    /// Parses one note's content. Unlike header and footer content, note references are not dropped
    /// here, and the context carries noteId.
    /// </summary>
    private static IReadOnlyList<DocumentBlock> ParseNoteContent(
        OpenXmlElement note, string path, int? noteId, OpenXmlPart? notesPart,
        List<Diagnostic> diagnostics, StyleResolver styleResolver,
        NumberingDefinitions numbering, IReadOnlySet<string> noteStoryRelationshipIds,
        IReadOnlySet<string> noteStoryBookmarkNames, DocumentProperties documentProperties)
    {
        // A fresh reader for each note tracks fields within that note only. Unclosed fields are
        // reported after ToArray has forced the walk.
        var fields = new FieldReader(documentProperties, false, false);
        var blocks = ParseBlockElements(
            note,
            path,
            new ParseContext(notesPart, diagnostics, styleResolver, numbering, fields, noteId,
                noteStoryRelationshipIds, noteStoryBookmarkNames))
            .Select(static parsedBlock => parsedBlock.Block)
            .ToArray();
        fields.ReportUnclosedFields(diagnostics, path);
        return NumberingResolver.Apply(
            FieldReferenceRewriter.MergeParagraphSpanningReferences(blocks, noteStoryRelationshipIds),
            numbering,
            diagnostics);
    }

    /// <summary>
    /// SectionProperties is set only on the last block produced from a paragraph whose pPr holds a
    /// sectPr. SectionSourcePath is then that paragraph's path plus "/pPr/sectPr", and empty
    /// otherwise.
    /// </summary>
    internal sealed record ParsedBlock(DocumentBlock Block, SectionProperties? SectionProperties, string SectionSourcePath);

    /// <summary>
    /// A lazy iterator: nothing is parsed until the caller enumerates, and the FieldReader in ctx
    /// changes as content is read, so callers that inspect field state must enumerate fully first.
    /// Each element kind has its own path index; for example, p, tbl, p gives p[0], tbl[0], p[1].
    /// The sdt and customXml branches recurse with the same context, table style and altChunkDepth.
    /// </summary>
    internal static IEnumerable<ParsedBlock> ParseBlockElements(
        OpenXmlElement parent, string sourcePath, ParseContext ctx, TableStyleParagraphContext? tableStyle = null,
        int altChunkDepth = 0)
    {
        var paragraphIndex = 0;
        var sdtIndex = 0;
        var tableIndex = 0;
        // This index is shared by the altChunk, customXml and unsupported-content paths, so they
        // count together; an altChunk followed by a customXml gives altChunk[0] and customXml[1].
        var customXmlIndex = 0;
        // Number of following sibling tables already merged into a joined table; they are skipped.
        var absorbedComponentCellCount = 0;
        foreach (var child in parent.ChildElements)
        {
            // Unknown w:p/w:tbl/w:sdt elements are re-typed so they parse like their typed counterparts.
            var candidate = MaybeRetypeUnknownWordBlock(child);
            switch (candidate)
            {
                case Paragraph paragraph:
                {
                    // The path is fixed for each source paragraph, so every paragraph expanded
                    // from it shares that path.
                    var paragraphPath = $"{sourcePath}/p[{paragraphIndex++}]";
                    foreach (var expandedParagraph in NestedTextContent.Expand(
                        paragraph, ctx.Diagnostics, paragraphPath))
                    {
                        var sectionProperties = expandedParagraph.ParagraphProperties?.GetFirstChild<SectionProperties>();
                        var paragraphs = ParagraphParser.ParseParagraphs(expandedParagraph, paragraphPath, ctx, tableStyle);
                        // One expanded paragraph can parse into several paragraphs, and only the
                        // last of them carries the section break, so the break comes after all of
                        // its content. With 3 results, indexes 0 and 1 get null and index 2 gets
                        // the sectPr and its path.
                        for (var paragraphIndexInGroup = 0; paragraphIndexInGroup < paragraphs.Count; paragraphIndexInGroup++)
                        {
                            var isLast = paragraphIndexInGroup == paragraphs.Count - 1;
                            yield return new ParsedBlock(
                                paragraphs[paragraphIndexInGroup],
                                isLast ? sectionProperties : null,
                                isLast ? $"{paragraphPath}/pPr/sectPr" : string.Empty);
                        }
                    }

                    break;
                }

                case SdtBlock sdt:
                {
                    var path = $"{sourcePath}/sdt[{sdtIndex++}]";
                    var sdtContent = sdt.GetFirstChild<SdtContentBlock>();
                    // A missing or childless sdtContent produces an Info diagnostic and no blocks;
                    // sdtIndex has still advanced, so later sdt paths keep their position.
                    if (sdtContent is null || !sdtContent.ChildElements.Any())
                    {
                        ctx.Diagnostics.Add(new Diagnostic(
                            "content-control-empty",
                            DiagnosticSeverity.Info,
                            "A block-level content control did not contain layout content.",
                            path));
                        break;
                    }

                    // The nested path sits under the sdt's path, so content paths read like
                    // body/sdt[0]/p[0].
                    foreach (var parsedBlock in ParseBlockElements(sdtContent, path, ctx, tableStyle,
                                 altChunkDepth))
                    {
                        yield return parsedBlock;
                    }

                    break;
                }

                case Table table:
                {
                    // Tables absorbed by an earlier join are skipped but still advance tableIndex,
                    // so later tables keep paths that match their position. If the first table
                    // absorbs 2, the next two tables are skipped and the one after them becomes
                    // tbl[3].
                    if (absorbedComponentCellCount > 0)
                    {
                        absorbedComponentCellCount--;
                        tableIndex++;
                        break;
                    }

                    var path = $"{sourcePath}/tbl[{tableIndex++}]";
                    // Join adjacent tables before parsing so the merged set renders as one table.
                    var (joinedTable, absorbed) = AdjacentTableJoin.Join(table);
                    absorbedComponentCellCount = absorbed;
                    // Field state is sampled before TableParser.Parse runs the cell callbacks, so
                    // it describes the point where the table starts. Cells get a context from
                    // ForTableCellContent that is told whether a field was open.
                    var tableInsideField = ctx.FieldReader.HasOpenField;
                    var tableInsideFieldCode = ctx.FieldReader.IsInsideFieldCode();
                    var tableModel = TableParser.Parse(joinedTable, path, ctx.Diagnostics, ctx.StyleResolver,
                        (container, childPath, cellTableStyle) => ParseBlockElements(
                            container, childPath, ctx.ForTableCellContent(tableInsideField), cellTableStyle,
                            altChunkDepth).Select(static parsedBlock => parsedBlock.Block).ToArray());
                    // The table has already been parsed at this point, so its text went through
                    // the field reader as the diagnostic says. The model built from it is then
                    // discarded instead of yielded.
                    if (tableInsideFieldCode)
                    {
                        ctx.Diagnostics.Add(new Diagnostic(
                            "table-inside-field-code",
                            DiagnosticSeverity.Info,
                            "A w:tbl inside an open field's instruction (or suppressed result) region is field code, "
                                + "not page content; its text was consumed as instruction text and the table was not laid out.",
                            path));
                        break;
                    }

                    yield return new ParsedBlock(tableModel, null, string.Empty);
                    break;
                }

                case AltChunk altChunk:
                {
                    // Alt chunks are handed to AltChunkImporter along with the current
                    // altChunkDepth, and every block it yields is passed through unchanged.
                    var path = $"{sourcePath}/altChunk[{customXmlIndex++}]";
                    foreach (var parsedBlock in AltChunkImporter.ParseAltChunk(
                                 altChunk, path, ctx, altChunkDepth))
                    {
                        yield return parsedBlock;
                    }

                    break;
                }

                case CustomXmlBlock customXml:
                {
                    var path = $"{sourcePath}/customXml[{customXmlIndex++}]";
                    foreach (var parsedBlock in ParseBlockElements(customXml, path, ctx, tableStyle,
                                 altChunkDepth))
                    {
                        yield return parsedBlock;
                    }

                    break;
                }

                // These property elements carry no layout blocks and are skipped without a
                // diagnostic. The test uses child, which is the same object as candidate here,
                // because typed elements are never re-typed.
                case not null when child is SectionProperties or DocumentFormat.OpenXml.Wordprocessing.TableCellProperties or CustomXmlProperties:
                {
                    break;
                }

                default:
                {
                    // Content-less markers are dropped silently. Anything else gets an Info
                    // diagnostic naming its local name, including an unknown w:p whose re-typing
                    // failed.
                    if (!OoxmlMarkup.IsContentlessMarker(candidate))
                    {
                        ctx.Diagnostics.Add(new Diagnostic(
                            "block-content-unsupported",
                            DiagnosticSeverity.Info,
                            $"Unsupported body content '{candidate.LocalName}' was dropped.",
                            $"{sourcePath}/{candidate.LocalName}[{customXmlIndex++}]"));
                    }

                    break;
                }
            }
        }
    }

    /// <summary>Recognises only an unknown element whose namespace is exactly the WordprocessingML main
    /// namespace <c>w</c> and whose local name is one of <c>p</c>/<c>tbl</c>/<c>sdt</c> — never an element
    /// of any other namespace even if it shares a local name.
    /// </summary>
    internal static bool IsUnknownWordBlock(OpenXmlElement element) =>
        element is OpenXmlUnknownElement unknown
        && unknown.NamespaceUri == "http://schemas.openxmlformats.org/wordprocessingml/2006/main"
        && unknown.LocalName is "p" or "tbl" or "sdt";

    /// <summary>Re-types an unknown WordprocessingML block element back to the typed element it
    /// represents; everything else is returned unchanged. See <see cref="IsUnknownWordBlock"/>.</summary>
    internal static OpenXmlElement MaybeRetypeUnknownWordBlock(OpenXmlElement child)
    {
        // Elements that are not unknown, and unknown ones outside the w namespace or not named p,
        // tbl or sdt, come back as the same instance.
        if (child is not OpenXmlUnknownElement unknown || !IsUnknownWordBlock(unknown))
        {
            return child;
        }

        try
        {
            // The typed element is rebuilt by parsing the unknown element's OuterXml. The default
            // arm maps to SdtBlock because "sdt" is the only name left after the
            // IsUnknownWordBlock check.
            return unknown.LocalName switch
            {
                "p" => new Paragraph(unknown.OuterXml),
                "tbl" => new Table(unknown.OuterXml),
                _ => new SdtBlock(unknown.OuterXml)
            };
        }
        catch (System.Exception e) when (
            e is System.ArgumentException or System.InvalidOperationException or System.Xml.XmlException)
        {
            // Markup that cannot be re-typed stays unknown and is handled by the caller's default branch.
            return child;
        }
    }
}
