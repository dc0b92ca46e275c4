/*
 * Turns a Word document into flat lists of ParagraphUnit records, each holding per-character atoms
 * plus a diff string built from the DiffChar of its diffable atoms. ExtractFlat walks the body
 * paragraphs in order. After each paragraph it appends the paragraphs of the footnotes and
 * endnotes that paragraph references, then its textbox paragraphs, then its diagram text, so
 * out-of-line content sits next to its anchor. ExtractComments and ExtractContainer do the same
 * walk over the comments part or any given part. Each entry point first sets the shared fields
 * styleCache, mainPart and currentPart, which atom extraction reads later, so one instance must
 * not run two extractions at once. Every paragraph's atoms go through whitespace collapsing and
 * then underscore-run disabling before a unit is built, and paragraphs left with no atoms yield no
 * unit.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal sealed class ParagraphExtractor
{
    /// <summary>
    /// Stands in for content that has no text of its own: note and comment references without a
    /// known mark, non-column breaks, opaque math and opaque images.
    /// </summary>
    private const char ObjectReplacementCharacter = '\uFFFC';
    /// <summary>
    /// Base of the symbol-font private-use range; SymbolCharacter ORs the low byte of w:char into
    /// it.
    /// </summary>
    private const int SymbolCharacterBase = 0xF000;

    private readonly bool includeSources;
    private readonly bool foldCaps;
    private readonly bool ignoreCase;
    private readonly bool simplifyRunProperties;
    /// <summary>
    /// When null, TryExtractImageAtom returns null, so images produce no atom at all.
    /// </summary>
    private readonly ImageSentinelAllocator? embedSentinels;
    /// <summary>
    /// When null, PAGE fields get no atom and the text of their displayed result is read as
    /// ordinary run text.
    /// </summary>
    private readonly PageFieldSentinelAllocator? pageFieldSentinels;
    /// <summary>
    /// When null, every note or comment reference becomes a plain object replacement atom, whether
    /// or not its mark is known.
    /// </summary>
    private readonly NoteReferenceSentinelAllocator? noteRefSentinels;
    /// <summary>
    /// When false, an image becomes one non-diffable atom, or no atom at all when run properties
    /// are simplified.
    /// </summary>
    private readonly bool compareImages;
    /// <summary>
    /// When false, each equation becomes one non-diffable placeholder atom.
    /// </summary>
    private readonly bool compareMathEquations;

    /// <summary>
    /// Per-extraction state, set by the entry point before any paragraph is read; styleCache is
    /// only usable once ExtractBody, ExtractComments or ExtractContainer has assigned it.
    /// </summary>
    private EffectiveStyleDefinitionsCache styleCache = null!;
    private IReadOnlyMainDocxPart? mainPart;
    private IReadOnlyDocxPart? currentPart;
    /// <summary>
    /// Both mark maps are replaced, not merged, on each ExtractBody call; other entry points leave
    /// them as they were.
    /// </summary>
    private IReadOnlyDictionary<string, string> footnoteMarks = new Dictionary<string, string>();
    private IReadOnlyDictionary<string, string> endnoteMarks = new Dictionary<string, string>();
    /// <summary>
    /// Running index stamped on every MathAtom of one equation; it grows once per equation across
    /// all extractions and is never reset here.
    /// </summary>
    private int mathCounter;
    /// <summary>
    /// Assigned at the start of each ExtractParagraph from that paragraph's section context and
    /// read by PageFieldAtom, so a PAGE field takes the number format of the section holding it.
    /// </summary>
    private OrdinalFormat? pageFieldLowerOrdinalFormat;

    public ParagraphExtractor(
        bool includeSources,
        bool foldCaps,
        bool simplifyRunProperties = false,
        ImageSentinelAllocator? embedSentinels = null,
        NoteReferenceSentinelAllocator? noteRefSentinels = null,
        PageFieldSentinelAllocator? pageFieldSentinels = null,
        bool compareImages = true,
        bool compareMathEquations = true,
        bool ignoreCase = false)
    {
        this.includeSources = includeSources;
        // foldCaps upper-cases only runs that render in caps or small caps, while ignoreCase
        // upper-cases every run; in both cases Char keeps the original letter and only DiffChar
        // changes.
        this.foldCaps = foldCaps;
        this.ignoreCase = ignoreCase;
        this.simplifyRunProperties = simplifyRunProperties;
        this.embedSentinels = embedSentinels;
        this.noteRefSentinels = noteRefSentinels;
        this.pageFieldSentinels = pageFieldSentinels;
        this.compareImages = compareImages;
        this.compareMathEquations = compareMathEquations;
    }

    /// <summary>Footnote marks by note id, as resolved for the last extracted document body.</summary>
    public IReadOnlyDictionary<string, string> FootnoteMarks => footnoteMarks;

    /// <summary>As <see cref="FootnoteMarks"/>, for endnotes.</summary>
    public IReadOnlyDictionary<string, string> EndnoteMarks => endnoteMarks;

    /// <summary>
    /// Returns body paragraphs with their out-of-line content interleaved, and refreshes
    /// FootnoteMarks and EndnoteMarks as a side effect.
    /// </summary>
    internal IReadOnlyList<ParagraphUnit> ExtractFlat(DocxDocument document)
    {
        return ExtractBody(document);
    }

    private IReadOnlyList<ParagraphUnit> ExtractBody(DocxDocument doc)
    {
        styleCache = doc.MainDocxPart.EffectiveStyleDefinitionsCache;
        mainPart = doc.MainDocxPart;
        // The main part is the relationship source for images and diagrams found in the body.
        currentPart = doc.MainDocxPart;

        // Resolved before the body walk: note reference atoms consult these maps.
        footnoteMarks = mainPart.FootnotesPart != null
            ? ToDictionary(NumberingUtils.GetFootnoteMarks(doc))
            : new Dictionary<string, string>();
        endnoteMarks = mainPart.EndnotesPart != null
            ? ToDictionary(NumberingUtils.GetEndnoteMarks(doc))
            : new Dictionary<string, string>();

        // With no w:body the result is an empty list.
        var body = doc.MainDocxPart.XRoot.Element(XNames.W.body);
        // Maps each key container (a table cell or the body) to its key. All plain body paragraphs
        // share "body:0"; a paragraph in the first cell keyed after that gets "tc:1", because the
        // suffix is the dictionary size at insertion.
        var paragraphIndex = new Dictionary<IReadOnlyXElement, string>();
        // Shared with note and textbox paragraphs of the same walk, so table keys stay unique
        // across all of them.
        var tableIndex = new Dictionary<IReadOnlyXElement, string>();
        var results = new List<ParagraphUnit>();
        var columnIndex = 0;
        var sectionContexts = SectionContextMap.Build(body);

        if (body != null)
        {
            // The predicate keeps the walk out of w:txbxContent, whose paragraphs are collected
            // through ExtractTextboxParagraphs instead; paragraphs inside tables are still
            // reached.
            foreach (var p in body.Descendants(XNames.W.p, e => e.Name != XNames.W.txbxContent))
            {
                // Paragraphs inside an mc:Fallback that follows an mc:Choice duplicate the Choice content.
                var pUnit = IsInFallback(p) ? null : ExtractParagraph(p, body, paragraphIndex, tableIndex, sectionContexts.Get(p));
                if (pUnit != null)
                {
                    // The record copy keeps every other field and adds the column the paragraph
                    // started in.
                    pUnit = pUnit with { ColumnIndex = columnIndex };
                    results.Add(pUnit);
                }

                // Columns advance at each column break and restart at each section break.
                if (HasColumnBreak(p))
                {
                    // The paragraph holding the break keeps the old index, but its own textbox and
                    // diagram paragraphs, extracted further down, get the new one. Several column
                    // breaks in one paragraph still advance the index by only one.
                    columnIndex++;
                }

                if (EndsSection(p))
                {
                    // The reset comes after the increment, so a paragraph with both a column break
                    // and a sectPr leaves the index at 0.
                    columnIndex = 0;
                }

                // Footnote and endnote paragraphs referenced from this paragraph
                var noteParagraphs = ExtractReferencedNotes(p, body, paragraphIndex, tableIndex, sectionContexts);
                if (noteParagraphs.Count > 0)
                {
                    results.AddRange(noteParagraphs);
                }

                // Textbox paragraphs
                var boxParagraphs = ExtractTextboxParagraphs(p, body, paragraphIndex, tableIndex, sectionContexts, columnIndex);
                if (boxParagraphs.Count > 0)
                {
                    results.AddRange(boxParagraphs);
                }

                // Diagram text (dgm:relIds → diagram data part → dgm:t)
                var diagramParagraphs = ExtractDiagramParagraphs(p, paragraphIndex, columnIndex);
                if (diagramParagraphs.Count > 0)
                {
                    results.AddRange(diagramParagraphs);
                }
            }
        }

        return results;
    }

    /// <summary>
    /// Groups marks by the note's w:id. Notes without an id are dropped, and for a repeated id the
    /// first mark wins; for example, (id 2, "a") then (id 2, "b") maps 2 to "a".
    /// </summary>
    private static IReadOnlyDictionary<string, string> ToDictionary(
        IEnumerable<(XElement Note, string Mark)> marks) =>
        marks
            .GroupBy(m => m.Note.Attribute(XNames.W.id)?.Value)
            .Where(g => g.Key != null)
            .ToDictionary(g => g.Key!, g => g.First().Mark);

    /// <summary>
    /// A Fallback counts only when an mc:Choice sibling precedes it; a Fallback standing alone is
    /// extracted like normal content.
    /// </summary>
    private static bool IsInFallback(IReadOnlyXElement e) =>
        e.Ancestors(XNames.MC.Fallback).Any(f => f.ElementsBeforeSelf(XNames.MC.Choice).Any());

    private static bool HasColumnBreak(IReadOnlyXElement p) =>
        p.Descendants(XNames.W.br).Any(br => br.Attribute(XNames.W.type)?.Value == "column");

    // A paragraph bearing sectPr in its own pPr ends its section.
    private static bool EndsSection(IReadOnlyXElement p) =>
        p.Element(XNames.W.pPr)?.Element(XNames.W.sectPr) != null;

    /// <summary>
    /// The paragraphs of the footnotes and endnotes referenced from a paragraph, each carrying its note's
    /// mark when one is known.
    /// </summary>
    private List<ParagraphUnit> ExtractReferencedNotes(
        XElement pElement,
        IReadOnlyXElement body,
        Dictionary<IReadOnlyXElement, string> paragraphIndex,
        Dictionary<IReadOnlyXElement, string> tableIndex,
        SectionContextMap sectionContexts)
    {
        var results = new List<ParagraphUnit>();
        // With neither notes part present, no reference can resolve, so the scan is skipped.
        if (mainPart!.FootnotesPart == null && mainPart.EndnotesPart == null)
        {
            return results;
        }

        foreach (var reference in pElement.Descendants()
                     .Where(IsFootnoteOrEndnoteReference)
                     .Where(r => !IsInFallback(r)))
        {
            // References whose note cannot be found in the notes parts are skipped silently.
            if (!TryGetNoteBody(reference, out var noteBody))
            {
                continue;
            }

            var kind = reference.Name == XNames.W.footnoteReference ? OutOfLineKind.Footnote : OutOfLineKind.Endnote;
            var id = reference.Attribute(XNames.W.id)?.Value;
            // A reference without w:id, or an id missing from the marks map, leaves the unit's
            // NoteMark at its default.
            var mark = id != null
                ? (kind == OutOfLineKind.Footnote ? footnoteMarks : endnoteMarks).GetValueOrDefault(id)
                : null;

            // Every paragraph in the note is taken, including ones inside tables in the note.
            foreach (var noteParagraph in noteBody.Descendants(XNames.W.p))
            {
                var unit = ExtractParagraph((XElement)noteParagraph, body, paragraphIndex, tableIndex,
                    sectionContexts.Get(noteParagraph), kind);
                if (unit != null)
                {
                    results.Add(mark != null ? unit with { NoteMark = mark } : unit);
                }
            }
        }

        return results;
    }

    private List<ParagraphUnit> ExtractTextboxParagraphs(
        XElement pElement,
        IReadOnlyXElement body,
        Dictionary<IReadOnlyXElement, string> paragraphIndex,
        Dictionary<IReadOnlyXElement, string> tableIndex,
        SectionContextMap sectionContexts,
        int columnIndex)
    {
        var results = new List<ParagraphUnit>();
        // Textbox paragraphs at any depth below the anchor paragraph are taken; those inside a
        // duplicated mc:Fallback are left out.
        foreach (var boxParagraph in pElement.Descendants(XNames.W.p).Where(bp => IsInTextbox(bp) && !IsInFallback(bp)))
        {
            // Kind is forced to TextBox here rather than inferred.
            var unit = ExtractParagraph(boxParagraph, body, paragraphIndex, tableIndex, sectionContexts.Get(boxParagraph),
                OutOfLineKind.TextBox);
            if (unit != null)
            {
                results.Add(unit with { ColumnIndex = columnIndex });
            }
        }

        return results;
    }

    private List<ParagraphUnit> ExtractDiagramParagraphs(
        XElement pElement,
        Dictionary<IReadOnlyXElement, string> paragraphIndex,
        int columnIndex)
    {
        var results = new List<ParagraphUnit>();
        foreach (var relIds in pElement.Descendants(XNames.DGM.relIds).Where(r => !IsInFallback(r)))
        {
            // The r:dm relationship id is resolved against currentPart, which during ExtractBody
            // is the main part.
            var dataModelId = relIds.Attribute(XNames.R.dm)?.Value;
            if (dataModelId == null || !currentPart!.TryGetPartById(dataModelId, out var dataPart))
            {
                continue;
            }

            var root = dataPart?.XRoot;
            if (root == null)
            {
                continue;
            }

            foreach (var text in root.Descendants(XNames.DGM.t))
            {
                // The namespace is taken from an existing DrawingML name, so this matches a:p
                // elements directly under each dgm:t.
                foreach (var drawingParagraph in text.Elements(XNames.A.accent1.Namespace + "p"))
                {
                    // Each DrawingML paragraph becomes its own unit; ones that end up with no
                    // atoms are dropped.
                    var unit = ExtractDiagramParagraph(drawingParagraph, relIds, paragraphIndex);
                    if (unit != null)
                    {
                        results.Add(unit with { ColumnIndex = columnIndex });
                    }
                }
            }
        }

        return results;
    }

    private ParagraphUnit? ExtractDiagramParagraph(
        IReadOnlyXElement drawingParagraph,
        IReadOnlyXElement relIds,
        Dictionary<IReadOnlyXElement, string> paragraphIndex)
    {
        // Same whitespace and underscore steps as Word paragraphs, so diffs of diagram text follow
        // the same rules.
        var atoms = DisableUnderscoreRuns(CollapseWhitespace(ExtractDrawingParagraphAtoms(drawingParagraph)));
        if (atoms.Count == 0)
        {
            return null;
        }

        // All paragraphs of one diagram share a key. The count includes body containers, so after
        // "body:0" and "tc:1" the first diagram becomes "diagram:2".
        if (!paragraphIndex.TryGetValue(relIds, out var key))
        {
            key = $"diagram:{paragraphIndex.Count}";
            paragraphIndex.Add(relIds, key);
        }

        var text = atoms.Where(a => a.IsDiffable).Select(a => a.DiffChar).StringConcat();
        // Diagram units carry no table location and no source element, whatever includeSources
        // says.
        return new ParagraphUnit(text, key, null, null)
        {
            Atoms = atoms,
            Kind = OutOfLineKind.Diagram
        };
    }

    /// <summary>Text atoms of a DrawingML paragraph; caps come from the run's <c>cap</c> attribute.</summary>
    private List<ParagraphAtom> ExtractDrawingParagraphAtoms(IReadOnlyXElement drawingParagraph)
    {
        var atoms = new List<ParagraphAtom>();
        foreach (var run in drawingParagraph.Elements(XNames.A.accent1.Namespace + "r"))
        {
            var cap = run.Element(XNames.A.rPr)?.Attribute((XName)"cap")?.Value;
            // && binds before ||, so ignoreCase alone is enough; otherwise foldCaps needs
            // cap="all" or cap="small", and cap="none" or a missing cap keeps case.
            var caps = ignoreCase || foldCaps && (cap == "all" || cap == "small");

            foreach (var t in run.Elements(XNames.A.accent1.Namespace + "t"))
            {
                var value = t.Value;
                for (var i = 0; i < value.Length; i++)
                {
                    var c = value[i];
                    // DrawingML atoms carry no Word run properties, so null is passed.
                    atoms.Add(new TextAtom(c, caps ? char.ToUpperInvariant(c) : c, null));
                }
            }
        }

        return atoms;
    }

    private static bool IsFootnoteOrEndnoteReference(IReadOnlyXElement e) =>
        e.Name == XNames.W.footnoteReference || e.Name == XNames.W.endnoteReference;

    /// <summary>
    /// Whether a footnote/endnote reference without a custom mark points at a note whose mark is known.
    /// </summary>
    private bool HasEmittedNoteReference(IReadOnlyXElement e)
    {
        // A reference with w:customMarkFollows shows its own text as the mark, so it is never
        // treated as emitted.
        if (!IsFootnoteOrEndnoteReference(e) || e.Attribute(XNames.W.customMarkFollows) != null) return false;
        var id = e.Attribute(XNames.W.id)?.Value;
        return id is not null
               && (e.Name == XNames.W.footnoteReference ? footnoteMarks : endnoteMarks).ContainsKey(id);
    }

    /// <summary>
    /// Extracts paragraphs from comments.xml at document-body granularity.
    /// </summary>
    public IReadOnlyList<ParagraphUnit> ExtractComments(DocxDocument document)
    {
        styleCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;
        mainPart = document.MainDocxPart;
        IReadOnlyDocxPart? commentsPart = mainPart.CommentsPart;
        // Images in comments resolve their relationships against the comments part when it exists.
        currentPart = commentsPart ?? mainPart;

        var results = new List<ParagraphUnit>();
        var xRoot = mainPart.CommentsPart?.XRoot;
        if (xRoot == null)
        {
            return results;
        }

        var paragraphIndex = new Dictionary<IReadOnlyXElement, string>();
        var tableIndex = new Dictionary<IReadOnlyXElement, string>();

        // Paragraphs are keyed per comment element or per table cell inside it, giving keys such
        // as "comment:0".
        foreach (var comment in xRoot.Elements(XNames.W.comment))
        {
            foreach (var paragraph in comment.Descendants(XNames.W.p))
            {
                var unit = ExtractParagraph((XElement)paragraph, comment, paragraphIndex, tableIndex, default,
                    OutOfLineKind.Comment);
                if (unit != null)
                    results.Add(unit);
            }
        }

        return results;
    }

    /// <summary>
    /// Extracts paragraph units from any part (header, footer, etc.) at document-body granularity.
    /// </summary>
    public IReadOnlyList<ParagraphUnit> ExtractContainer(DocxDocument document, IReadOnlyDocxPart part,
        OrdinalFormat? pageNumberFormat = null)
    {
        styleCache = document.MainDocxPart.EffectiveStyleDefinitionsCache;
        mainPart = document.MainDocxPart;
        currentPart = part;

        var results = new List<ParagraphUnit>();

        var root = part.XRoot;
        if (root == null)
        {
            return results;
        }

        // Every paragraph of the part shares the given page number format.
        var containerContext = new SectionContext { PageNumberFormat = pageNumberFormat };
        var paragraphIndex = new Dictionary<IReadOnlyXElement, string>();
        var tableIndex = new Dictionary<IReadOnlyXElement, string>();

        // The whole part is walked without the textbox filter the body walk uses, so textbox
        // paragraphs are found here directly.
        foreach (var paragraph in root.Descendants(XNames.W.p))
        {
            var unit = IsInFallback(paragraph)
                ? null
                : ExtractParagraph((XElement)paragraph, root, paragraphIndex, tableIndex, containerContext);
            if (unit != null)
                results.Add(unit);
        }

        return results;
    }

    /// <summary>
    /// Locates the note body a footnote or endnote reference points at.
    /// </summary>
    private bool TryGetNoteBody(IReadOnlyXElement reference, [NotNullWhen(true)] out IReadOnlyXElement? noteBody) =>
        reference.Name == XNames.W.footnoteReference
            ? mainPart!.TryGetFootnoteById(FootnoteId.From(reference), out noteBody)
            : mainPart!.TryGetEndnoteById(EndnoteId.From(reference), out noteBody);

    private ParagraphUnit? ExtractParagraph(
        XElement pElement,
        IReadOnlyXElement bodyOrContainer,
        Dictionary<IReadOnlyXElement, string> paragraphIndex,
        Dictionary<IReadOnlyXElement, string> tableIndex,
        SectionContext section,
        OutOfLineKind? kind = null)
    {
        // This must happen before atom extraction, because PAGE field atoms read this field while
        // the paragraph is walked.
        pageFieldLowerOrdinalFormat = section.PageNumberFormat;
        // Underscore runs are found after whitespace is collapsed, so they are counted over the
        // final atom sequence.
        var atoms = DisableUnderscoreRuns(CollapseWhitespace(ExtractParagraphAtoms(pElement)));

        // When the caller gives no kind, a paragraph under any w:txbxContent is marked TextBox and
        // all others Body.
        return BuildParagraphUnit(pElement, atoms, bodyOrContainer, paragraphIndex, tableIndex, section,
            kind ?? (IsInTextbox(pElement) ? OutOfLineKind.TextBox : OutOfLineKind.Body));
    }

    private ParagraphUnit? BuildParagraphUnit(
        XElement pElement,
        List<ParagraphAtom> atoms,
        IReadOnlyXElement bodyOrContainer,
        Dictionary<IReadOnlyXElement, string> paragraphIndex,
        Dictionary<IReadOnlyXElement, string> tableIndex,
        SectionContext section,
        OutOfLineKind kind = OutOfLineKind.Body)
    {
        // A paragraph whose atoms are all non-diffable, such as one holding only an opaque image,
        // still yields a unit, with empty text.
        if (atoms.Count == 0)
        {
            return null;
        }

        var container = GetIndexContainer(pElement, bodyOrContainer);

        if (!paragraphIndex.TryGetValue(container, out var paraIndex))
        {
            paraIndex = $"{container.Name.LocalName}:{paragraphIndex.Count}";
            paragraphIndex.Add(container, paraIndex);
        }

        var text = atoms.Where(a => a.IsDiffable).Select(a => a.DiffChar).StringConcat();

        return new ParagraphUnit(text, paraIndex,
            GetTableCellLocation(pElement, tableIndex),
            includeSources ? pElement : null)
            {
                Atoms = atoms,
                SectionWidthTwips = section.SectionWidthTwips,
                EffectiveWidthTwips = section.EffectiveWidthFor(pElement),
                SectionIsMultiColumn = section.IsMultiColumn,
                MinColumnWidthTwips = section.MinColumnTwips,
                Kind = kind
            };
    }

    private List<ParagraphAtom> ExtractParagraphAtoms(XElement pElement)
    {
        var atoms = new List<ParagraphAtom>();
        // Fields can nest, so each w:fldChar begin pushes a state and the innermost open field is
        // always on top. The stack lives for one paragraph only.
        var fieldStack = new Stack<FieldState>();

        foreach (var containerElement in pElement
                     // Do not descend into these, we handle them separately. If a textbox contains a math
                     // equation, we want AtomIndexConverter to replace the textbox representation entirely
                     // with the math equation.
                     .Descendants(null, e => !ContainersWithSeparateHandling.Contains(e.Name))
                     // Math equations are taken out whole here rather than atom by atom.
                     .Where(e => e.Name == XNames.W.r || e.Name == XNames.M.oMath ||
                                 e.Name == XNames.M.oMathPara))
        {
            // An equation is handed over whole, and the run search never descends into it.
            if (containerElement.Name == XNames.M.oMath || containerElement.Name == XNames.M.oMathPara)
            {
                ExtractMathAtoms(containerElement, atoms);
                continue;
            }

            // Every atom of the run shares this one properties element; simplification happens
            // once per run.
            var runPropsXml = simplifyRunProperties
                ? TrustedRunProperties.Simplify(containerElement.Element(XNames.W.rPr))
                : containerElement.Element(XNames.W.rPr);
            // Caps are decided once per run, from the run's effective style properties.
            var caps = ignoreCase ||
                       foldCaps && RendersCaps(containerElement);

            // Other descendants, such as w:rPr or deleted text, produce nothing; the textbox
            // filter keeps textbox runs out of the anchor paragraph.
            foreach (var rEl in containerElement
                         .Descendants(null, e => e.Name != XNames.W.txbxContent)
                         .Where(candidate => ActiveContentElementNames.Contains(candidate.Name)))
            {
                // Field instruction text is collected up to the separator; a PAGE field's displayed result
                // becomes one atom at the field's end.
                if (rEl.Name == XNames.W.fldChar)
                {
                    var fieldCharType = rEl.Attribute(XNames.W.fldCharType)?.Value;
                    if (fieldCharType == FldCharType.Begin)
                    {
                        fieldStack.Push(new FieldState());
                    }
                    else if (fieldCharType == FldCharType.Separate && fieldStack.Count > 0)
                    {
                        // A separate or end with no open field, as in a field begun in an earlier
                        // paragraph, is ignored.
                        fieldStack.Peek().MarkSeparator();
                    }
                    else if (fieldCharType == FldCharType.End && fieldStack.Count > 0)
                    {
                        // The field closes here, and only PAGE fields produce an atom.
                        EmitPageField(fieldStack.Pop(), atoms, runPropsXml);
                    }

                    continue;
                }

                if (rEl.Name == XNames.W.instrText)
                {
                    // Instruction text may span several runs and is joined in order; anything
                    // after the separator belongs to the displayed result and is not part of the
                    // instruction.
                    if (fieldStack.Count > 0 && !fieldStack.Peek().PassedSeparator)
                        fieldStack.Peek().Instruction.Append(rEl.Value);
                    continue;
                }

                if (pageFieldSentinels != null)
                {
                    // While inside a PAGE field's result, w:t text is buffered and all other
                    // active elements are dropped. For example, a cached result "3" yields no text
                    // atom, only one page field atom when the field ends.
                    var page = InTopmostResult(fieldStack);
                    if (page != null)
                    {
                        // The first run of the result supplies the properties; later runs do not
                        // overwrite them.
                        page.EndRunProperties ??= runPropsXml;
                        if (rEl.Name == XNames.W.t)
                            page.Result.Append(rEl.Value);
                        continue;
                    }
                }

                if (rEl.Name == XNames.W.drawing || rEl.Name == XNames.W.pict)
                {
                    var image = TryExtractImageAtom(rEl);
                    if (image != null) atoms.Add(image);
                }
                else if (NoteReferenceElements.Contains(rEl.Name))
                {
                    // Only a reference with a known mark and an available allocator gets the
                    // shared sentinel marked true; all others get the replacement character marked
                    // false.
                    atoms.Add(noteRefSentinels != null && HasEmittedNoteReference(rEl)
                        ? new ReferenceAtom(noteRefSentinels.Sentinel, noteRefSentinels.Sentinel, runPropsXml, rEl, true)
                        : new ReferenceAtom(ObjectReplacementCharacter,
                            ObjectReplacementCharacter, runPropsXml, rEl, false));
                }
                else if (rEl.Name == XNames.W.tab)
                {
                    // A tab keeps '\t' as its Char, which CollapseWhitespace relies on, but diffs
                    // as a space.
                    atoms.Add(new TextAtom('\t', ' ', runPropsXml));
                }
                else if (rEl.Name == XNames.W.sym)
                {
                    if (SymbolCharacter(rEl) is { } symbol)
                        atoms.Add(new SymbolAtom(symbol, symbol, runPropsXml, rEl));
                }
                else if (rEl.Name == XNames.W.br)
                {
                    // Column breaks produce no atom, since they only move ColumnIndex in
                    // ExtractBody; page and line breaks diff as a space.
                    if (rEl.Attribute(XNames.W.type)?.Value != "column")
                        atoms.Add(new BreakAtom(ObjectReplacementCharacter, ' ', runPropsXml, rEl));
                }
                else
                {
                    // After the earlier branches only w:t is left. Math alphanumerics are
                    // flattened only when run properties are simplified.
                    var paraText = simplifyRunProperties ? NormalizeMathAlphanumerics(rEl.Value) : rEl.Value;
                    for (var i = 0; i < paraText.Length; i++)
                    {
                        var c = paraText[i];
                        // One atom per UTF-16 unit, so a character outside the BMP becomes two
                        // atoms.
                        atoms.Add(new TextAtom(c, caps ? char.ToUpperInvariant(c) : c, runPropsXml));
                    }
                }
            }
        }

        return atoms;
    }

    private void ExtractMathAtoms(XElement mathElement, List<ParagraphAtom> atoms)
    {
        // The index is taken before the option checks, so opaque and empty equations use up a
        // number too.
        var index = mathCounter++;

        if (!compareMathEquations)
        {
            // Opaque: a single placeholder that takes no part in text diffing.
            atoms.Add(new MathAtom(ObjectReplacementCharacter, ObjectReplacementCharacter, null,
                mathElement, index) { IsDiffable = false });
            return;
        }

        // Only m:t text counts, so structure such as fractions or superscripts is not reflected in
        // the atoms.
        var raw = string.Concat(mathElement.Descendants(XNames.M.t).Select(t => t.Value));
        var mathNormalized = NormalizeMathAlphanumerics(raw);

        if (mathNormalized.Length == 0)
        {
            // An equation without text is represented by a single placeholder.
            atoms.Add(new MathAtom(ObjectReplacementCharacter, ObjectReplacementCharacter, null,
                mathElement, index));
            return;
        }

        // Every character of the equation shares the same source element and index, which ties the
        // atoms back to one equation.
        atoms.AddRange(mathNormalized.Select(ch => new MathAtom(ch, ch, null, mathElement, index)));
    }

    // Mathematical alphanumeric symbols (bold, italic, script, fraktur, double-struck, ...) are mapped to
    // their plain compatibility equivalents.
    private static string NormalizeMathAlphanumerics(string text)
    {
        // Fast path: text without such symbols is returned as is.
        if (!text.EnumerateRunes().Any(IsMathAlphanumeric))
        {
            return text;
        }

        // NFKC is applied per rune, so U+1D400 (mathematical bold capital A) becomes "A" while
        // other characters stay untouched.
        return string.Concat(text.EnumerateRunes().Select(r
            => IsMathAlphanumeric(r) ? r.ToString().Normalize(NormalizationForm.FormKC) : r.ToString()));
    }

    /// <summary>
    /// Inclusive bounds of the Unicode Mathematical Alphanumeric Symbols block.
    /// </summary>
    private static bool IsMathAlphanumeric(Rune rune) => rune.Value >= 0x1D400 && rune.Value <= 0x1D7FF;

    private ParagraphAtom PageFieldAtom(string instruction, string cachedResult, XElement? rPr)
    {
        // The sentinel depends on both the instruction and the current section's number format, so
        // the same field in differently numbered sections can differ.
        var sentinel = pageFieldSentinels!.SentinelFor(instruction, pageFieldLowerOrdinalFormat);
        return new PageFieldAtom(sentinel, sentinel, rPr, new PageFieldValue(instruction, cachedResult));
    }

    private void EmitPageField(FieldState field, List<ParagraphAtom> atoms, XElement? endRunProperties)
    {
        if (pageFieldSentinels != null && field.IsPageField)
        {
            // The result's first run properties win; the end run's are used only when the result
            // had no run.
            atoms.Add(PageFieldAtom(field.Instruction.ToString(), field.Result.ToString(),
                field.EndRunProperties ?? endRunProperties));
        }
    }

    /// The innermost open PAGE field whose displayed result is being read, if any.
    private static FieldState? InTopmostResult(Stack<FieldState> fieldStack) =>
        fieldStack.FirstOrDefault(state => state.PassedSeparator && state.IsPageField);

    private static bool IsPageFieldInstruction(string instruction)
    {
        // Only the first token is checked, so a switch after "PAGE" still qualifies, while an
        // instruction starting with another word does not.
        var tokens = InstrTextTokenizer.Tokenize(instruction).FirstOrDefault();
        return tokens is InstrTextToken.Arg arg && arg.Text.Equals("PAGE", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>w:sym's w:char attribute holds hex digits naming a character in the symbol font range.</summary>
    private static char? SymbolCharacter(XElement sym)
    {
        // The digits are read as hex and only the low byte is kept. For example, "F041" gives
        // 0xF041 and "41" gives 0x41 | 0xF000 = 0xF041, so both map to the same character.
        var code = sym.Attribute(XNames.W.@char)?.Value;
        return code != null && int.TryParse(code, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var n)
            ? (char)(SymbolCharacterBase | (n & 0xFF))
            : null;
    }

    /// <summary>
    /// Build an EmbedAtom for a drawing/pict element that wraps its own embedded image. Returns null for any
    /// other drawing content.
    /// </summary>
    private ParagraphAtom? TryExtractImageAtom(XElement drawingOrPict)
    {
        // Drawings without their own image, and any inside a duplicated mc:Fallback, yield no
        // atom.
        if (embedSentinels is null || !ImageEmbeds.HasOwnImage(drawingOrPict) || IsInFallback(drawingOrPict))
        {
            return null;
        }

        if (!compareImages)
        {
            // Opaque: a changed image shows as one replaced unit; dropped entirely when run properties
            // are simplified.
            return simplifyRunProperties
                ? null
                : new EmbedAtom(ObjectReplacementCharacter, ObjectReplacementCharacter, null,
                    WithCollapsedTextboxes(drawingOrPict)) { IsDiffable = false };
        }

        // Images the allocator has no sentinel for are dropped.
        var sentinel = embedSentinels.SentinelFor(drawingOrPict, currentPart);

        return sentinel is { } s ? new EmbedAtom(s, s, null, WithCollapsedTextboxes(drawingOrPict)) : null;
    }

    /// <summary>
    /// Textbox text belongs to its own paragraph stream (<see cref="ExtractTextboxParagraphs"/>); content
    /// fingerprints see the image alone.
    /// </summary>
    private static XElement WithCollapsedTextboxes(XElement drawingOrPict)
    {
        // Without textbox content the element is returned as is; otherwise each w:txbxContent in
        // the clone is reduced to one empty w:p.
        if (!drawingOrPict.Descendants(XNames.W.txbxContent).Any()) return drawingOrPict;
        var clone = drawingOrPict.Clone();
        foreach (var txbx in clone.DescendantsAndSelf(XNames.W.txbxContent).ToArray())
        {
            txbx.ReplaceNodes(new XElement(XNames.W.p));
        }

        return clone;
    }

    private static List<ParagraphAtom> CollapseWhitespace(List<ParagraphAtom> atoms)
    {
        var result = new List<ParagraphAtom>(atoms.Count);
        var i = 0;
        while (i < atoms.Count)
        {
            // Opaque atoms are copied through even when their Char is whitespace, and only
            // non-opaque whitespace starts a gap.
            if (!atoms[i].IsOpaque && char.IsWhiteSpace(atoms[i].Char))
            {
                ParagraphAtom chosen = atoms[i];
                while (i < atoms.Count && char.IsWhiteSpace(atoms[i].Char))
                {
                    if (atoms[i].Char == '\t') chosen = atoms[i];
                    i++;
                }

                // Leading whitespace is dropped; a gap keeps a tab if it has one, else becomes one space.
                if (result.Count > 0)
                    result.Add(chosen.Char == '\t' ? chosen : chosen with { Char = ' ', DiffChar = ' ' });
            }
            else
            {
                result.Add(atoms[i]);
                i++;
            }
        }

        // Strips trailing whitespace, which the gap logic cannot see coming.
        while (result.Count > 0 && !result[^1].IsOpaque && char.IsWhiteSpace(result[^1].Char))
            result.RemoveAt(result.Count - 1);
        return result;
    }

    /// <summary>
    /// Runs of three or more underscores (fill-in lines) are kept as atoms but left out of the diffed text.
    /// </summary>
    private static List<ParagraphAtom> DisableUnderscoreRuns(List<ParagraphAtom> atoms)
    {
        // The check uses Char, not DiffChar. "a__b" is kept diffable, while "a___b" keeps its
        // three underscores as atoms but leaves them out of the text.
        for (var i = 0; i < atoms.Count; i++)
        {
            if (atoms[i].Char != '_')
                continue;

            var start = i;
            while (i < atoms.Count && atoms[i].Char == '_')
                i++;

            if (i - start >= 3)
            {
                for (var j = start; j < i; j++)
                    atoms[j] = atoms[j] with { IsDiffable = false };
            }
        }

        return atoms;
    }

    /// <summary>
    /// Whether the run's effective properties render it in caps or small caps.
    /// </summary>
    private bool RendersCaps(IReadOnlyXElement runLevel)
    {
        // Effective properties include style inheritance, so a caps setting from a character or
        // paragraph style counts as well as direct formatting.
        var effective = styleCache.GetEffectiveRunProperties(runLevel);
        return effective.TryGet(out Caps? caps) && caps.IsActive ||
               effective.TryGet(out SmallCaps? smallCaps) && smallCaps.IsActive;
    }

    private static TableCellLocation? GetTableCellLocation(IReadOnlyXElement element,
        Dictionary<IReadOnlyXElement, string> tableIndex)
    {
        // Nearest ancestors are taken, so a paragraph in a nested table is located in the
        // innermost table.
        var cell = element.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tc);
        var row = element.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tr);
        var table = element.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tbl);

        if (cell == null || row == null || table == null)
            return null;

        if (!tableIndex.TryGetValue(table, out var tableKey))
        {
            tableKey = $"table:{tableIndex.Count}";
            tableIndex.Add(table, tableKey);
        }

        // Positions count row and cell elements, looking through wrappers, not grid columns; a
        // cell after a spanned cell still has index 1.
        var rows = ChildrenIncludingSdts(table, XNames.W.tr).ToList();
        var cells = ChildrenIncludingSdts(row, XNames.W.tc).ToList();

        // The cell count is also stored, giving each cell's position relative to the width of its
        // own row.
        return new TableCellLocation(tableKey, rows.IndexOf(row), cells.IndexOf(cell), cells.Count);
    }

    /// <summary>
    /// Finds matching children, looking through structured document tag and custom XML wrappers.
    /// </summary>
    private static IEnumerable<IReadOnlyXElement> ChildrenIncludingSdts(IReadOnlyXElement element,
        XName childName)
    {
        // Wrappers are unwrapped recursively, so an sdt inside a customXml is also searched.
        foreach (var child in element.Elements())
        {
            if (child.Name == childName)
            {
                yield return child;
            }
            else if (child.Name == XNames.W.sdt && child.Element(XNames.W.sdtContent) is { } sdtContent)
            {
                foreach (var nested in ChildrenIncludingSdts(sdtContent, childName))
                {
                    yield return nested;
                }
            }
            else if (child.Name == XNames.W.customXml)
            {
                foreach (var nested in ChildrenIncludingSdts(child, childName))
                {
                    yield return nested;
                }
            }
        }
    }

    /// <summary>
    /// The element paragraph keys are counted per: the enclosing table cell, else the body or container.
    /// Textbox paragraphs always count against the body or container.
    /// </summary>
    private static IReadOnlyXElement GetIndexContainer(IReadOnlyXElement paragraph, IReadOnlyXElement bodyOrContainer)
    {
        // A textbox inside a table cell still keys against the body or container, not the cell.
        if (IsInTextbox(paragraph))
        {
            return bodyOrContainer;
        }

        return paragraph.Ancestors().FirstOrDefault(a => a.Name == XNames.W.tc) ?? bodyOrContainer;
    }

    private static bool IsInTextbox(IReadOnlyXElement paragraph) =>
        paragraph.Ancestors().Any(a => a.Name == XNames.W.txbxContent);

    /// <summary>
    /// Reference kinds that become one ReferenceAtom each.
    /// </summary>
    private static readonly XName[] NoteReferenceElements =
    {
        XNames.W.footnoteReference, XNames.W.endnoteReference,
        XNames.W.footnoteRef, XNames.W.endnoteRef,
        XNames.W.commentReference, XNames.W.annotationRef
    };

    /// <summary>
    /// Elements of a run that produce atoms or drive field tracking; anything else in a run is
    /// ignored.
    /// </summary>
    private static readonly XName[] ActiveContentElementNames =
    {
        XNames.W.t, XNames.W.tab, XNames.W.br, XNames.W.sym, XNames.W.drawing, XNames.W.pict,
        XNames.W.footnoteReference, XNames.W.endnoteReference, XNames.W.footnoteRef, XNames.W.endnoteRef,
        XNames.W.commentReference, XNames.W.annotationRef, XNames.W.fldChar, XNames.W.instrText
    };

    // The run search does not descend into these: math is extracted whole, and textbox paragraphs are
    // extracted separately.
    private static readonly HashSet<XName> ContainersWithSeparateHandling =
    [
        XNames.W.txbxContent,
        XNames.M.oMath,
        XNames.M.oMathPara,
    ];

    /// <summary>
    /// Tracks one open field inside a paragraph from its begin to its end.
    /// </summary>
    private sealed class FieldState
    {
        public StringBuilder Instruction { get; } = new();
        public bool PassedSeparator { get; private set; }
        public bool IsPageField { get; private set; }
        public StringBuilder Result { get; } = new();

        /// <summary>
        /// Properties of the first run in the field's displayed result.
        /// </summary>
        public XElement? EndRunProperties { get; set; }

        public void MarkSeparator()
        {
            PassedSeparator = true;
            // The PAGE test runs once, at the separator, against the instruction gathered so far.
            IsPageField = IsPageFieldInstruction(Instruction.ToString());
        }
    }
}
