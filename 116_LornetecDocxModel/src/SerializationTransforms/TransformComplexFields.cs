/*
 * Converts Word complex fields, stored as begin, optional separate and end fldChar markers that
 * may span several paragraphs, into one ComplexField node holding instruction paragraphs and
 * result paragraphs, and expands them back. Preprocess pairs the markers with a stack in document
 * order, unwraps droppable content controls between them, then rebuilds the surrounding paragraphs
 * so the field sits inside one cloned container. Postprocess walks ComplexField nodes and rebuilds
 * the markers, merging the first instruction and first result paragraph inline with the field's
 * paragraph. Both passes materialize their lists before changing the tree.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;
using NumPr = Lornetec.Docx.Model.Styles.Properties.NumPr;

namespace Lornetec.Docx.Model.SerializationTransforms;

/// <summary>
/// Transforms field elements matching begin/(separate)/end to and from
/// non-standard <see cref="ComplexField" /> element.
/// </summary>
/// <remarks>
/// http://www.datypic.com/sc/ooxml/e-w_r.htm
/// </remarks>
internal class TransformComplexFields: IDocxContentTransform {

    /// <summary>
    /// Used only to warn about a separate or end marker that has no open begin.
    /// </summary>
    private static readonly ILog Log;

    public void Preprocess(DocxContentContainer container) {
        // ToArray finishes pairing every marker before any transform moves nodes, because
        // FindComplexFields lazily walks Descendants.
        foreach (FieldChars field in FindComplexFields(container).ToArray()) {
            (FldChar begin, FldChar? separate, FldChar? end) = field;
            // AssertValid in FindComplexFields has already checked that End is set; AssertNotNull
            // only narrows the nullable type.
            TransformToComplexField(begin, separate, end.AssertNotNull());
        }
    }

    public void Postprocess(DocxContentContainer container) {
        // The list is captured first because TransformToFldChars replaces the field's parent while
        // the walk would still be running.
        foreach (ComplexField complexField in EnumerateComplexFields(container).ToArray()) {
            TransformToFldChars(complexField);
        }
    }

    private static IEnumerable<ComplexField> EnumerateComplexFields(DocxContentContainer container) {
        Stack<ComplexField> stack = new Stack<ComplexField>();
        // Pushing in reverse makes the stack pop fields in document order.
        foreach (ComplexField complexField in container.Descendants<ComplexField>().Reverse()) {
            stack.Push(complexField);
        }
        while (stack.Count > 0) {
            ComplexField current = stack.Pop();
            yield return current;
            // Fields inside this field's instructions are pushed after it is yielded, so they come
            // out right after it, depth first.
            foreach (ComplexField nested in current.Instructions.Descendants<ComplexField>().Reverse()) {
                stack.Push(nested);
            }
        }
    }

    private static void TransformToComplexField(FldChar begin, FldChar? separate, FldChar end) {
        UnwrapInnerSdts(begin, separate, end);

        // Without a separator the whole span from begin to end is instructions, and the result is
        // empty because a range from end to end holds nothing.
        separate ??= end;

        // These lists are forced now, in this order, because ExtractParagraphsBetween detaches
        // nodes as it runs; instructions must be taken before the result content.
        List<IDocxContent> contentBeforeBegin = begin.Parent.ChildrenBetweenExclusive(null, begin).ToList();
        List<IDocxContent> instructions = ExtractParagraphsBetween(begin, separate).ToList();
        List<IDocxContent> content = ExtractParagraphsBetween(separate, end).ToList();
        List<IDocxContent> contentAfterEnd = end.Parent.ChildrenBetweenExclusive(end, null).ToList();

        // a begin element and its corresponding end element must have the same type of revision mark,
        // since properties of the resulting complex field are only taken from begin.
        Assert.That(begin.Revision?.GetType() == end.Revision?.GetType(), "begin.Revision?.GetType() == end.Revision?.GetType()");

        ComplexField complexField = new ComplexField(instructions, content, begin.Lock, begin.Dirty, begin.FldData) {
            Revision = begin.Revision,
            RunStyle = begin.Style,
            RedlineHidden = begin.RedlineHidden,
        };

        // The clone keeps begin's paragraph properties and receives the text before begin, the
        // field and the text after end.
        DocxContentContainer docxContentContainer = begin.Parent.CloneWithoutChildren();
        if (docxContentContainer is Paragraph paragraph && end.Parent is Paragraph endParagraph) {
            // propagate paragraph marker revision info of the paragraph holding the end element
            // to the cloned paragraph.
            paragraph.SetParagraphMarkerRevision(endParagraph.ParagraphMarkerRevision);
            paragraph.MarkRevisionParaId = endParagraph.MarkRevisionParaId ?? endParagraph.RevisionParaId;
        }

        contentBeforeBegin.Remove();
        docxContentContainer.Add(contentBeforeBegin);
        docxContentContainer.Add(complexField);
        contentAfterEnd.Remove();
        docxContentContainer.Add(contentAfterEnd);
        begin.Parent.AddBeforeSelf(docxContentContainer);
        // Removes every sibling from begin's container through end's, for example P1, P2 and P3
        // when begin sits in P1 and end in P3, leaving only the new container inserted before P1.
        begin.Parent.Parent.ChildrenBetweenInclusive(begin.Parent, end.Parent).Remove();
    }

    /// <summary>
    /// On a shared parent the nodes between the markers go into one paragraph; otherwise it yields
    /// the tail of start's paragraph, the whole sibling paragraphs between, then the head of end's
    /// paragraph.
    /// </summary>
    private static IEnumerable<IDocxContent> ExtractParagraphsBetween(FldChar start, FldChar end) {
        if (start.Parent == end.Parent) {
            // Nothing between the markers yields no paragraph, so an empty range adds no empty
            // paragraph.
            IDocxContent[] between = start.Parent.ChildrenBetweenExclusive(start, end).ToArray();
            if (!between.Any()) {
                yield break;
            }

            between.Remove();
            // The fragment drops list numbering so it does not repeat the source paragraph's
            // number.
            Paragraph paragraph = start.Parent is Paragraph startParagraph ? CreateUnnumberedParagraphFrom(startParagraph) : new Paragraph();
            paragraph.Add(between);
            yield return paragraph;
            yield break;
        }

        // All three ranges are read before any removal, while both markers are still in place.
        IDocxContent[] first = start.Parent.ChildrenBetweenExclusive(start, null).ToArray();
        IDocxContent[] middle = start.Parent.Parent.ChildrenBetweenExclusive(start.Parent, end.Parent).ToArray();
        IDocxContent[] last = end.Parent.ChildrenBetweenExclusive(null, end).ToArray();
        first.Remove();
        Paragraph firstParagraph = start.Parent is Paragraph firstParent ? CreateUnnumberedParagraphFrom(firstParent) : new Paragraph();
        firstParagraph.Add(first);
        yield return firstParagraph;

        foreach (IDocxContent item in middle) {
            yield return item;
        }

        last.Remove();
        // The last fragment is a plain clone and keeps the numbering of end's paragraph.
        Paragraph lastParagraph = end.Parent is Paragraph lastParent ? (Paragraph)lastParent.CloneWithoutChildren() : new Paragraph();
        lastParagraph.Add(last);
        yield return lastParagraph;
    }

    /// <summary>
    /// Takes the first ancestor of begin, in Ancestors order, that also contains end, then climbs
    /// until it also contains separate.
    /// </summary>
    private static IDocxContent FindLca(FldChar begin, FldChar? separate, FldChar end) {
        HashSet<IDocxContent> set = new HashSet<IDocxContent>(end.Ancestors());
        IDocxContent docxContent = begin.Ancestors().First(set.Contains);
        if (separate is not null) {
            for (HashSet<IDocxContent> hashSet = new HashSet<IDocxContent>(separate.Ancestors()); !hashSet.Contains(docxContent); docxContent = docxContent.Parent.AssertNotNull()) {
            }
        }

        return docxContent;
    }

    /// <summary>
    /// Returns node's ancestors up to but not including lca, and throws if lca is never reached.
    /// </summary>
    private static IEnumerable<IDocxContent> AncestorsBelow(IDocxContent node, IDocxContent lca) {
        foreach (IDocxContent item in node.Ancestors()) {
            if (item == lca) {
                yield break;
            }

            yield return item;
        }

        throw new InvalidOperationException("AncestorsBelow: lca not found in node's ancestor chain");
    }

    private static void UnwrapInnerSdts(FldChar begin, FldChar? separate, FldChar end) {
        IDocxContent docxContent = FindLca(begin, separate, end);
        List<List<IDocxContent>> ancestorChains = new IDocxContent?[3] { begin, separate, end }.WhereNotNull().Select(fc => AncestorsBelow(fc, docxContent).ToList()).ToList();
        // Content controls do not count toward depth: a chain of one Sdt and two other nodes and a
        // chain of two other nodes both count 2 and pass.
        if (ancestorChains.Select((List<IDocxContent> s) => s.Count((IDocxContent c) => c is not Sdt)).Distinct().Count() > 1) {
            throw new DocxModelException("cannot transform complex field: fldChar elements are at different (effective) depths");
        }

        // Distinct because one Sdt can wrap more than one marker and so appear in several chains.
        List<Sdt> sdts = ancestorChains.SelectMany((List<IDocxContent> s) => s).OfType<Sdt>().Distinct().ToList();
        if (sdts.Count == 0) {
            return;
        }

        // Every control is checked before any is unwrapped, so a throw leaves the tree unchanged.
        if (!sdts.All(IsDroppableSdt)) {
            throw new DocxModelException("cannot transform complex field: sdt with type or data binding cannot be dropped");
        }

        foreach (Sdt sdt in sdts) {
            if (sdt.Revision is not null) {
                // The control's revision is copied to its children first, so change tracking is
                // not lost with the wrapper.
                foreach (IRevisionPropagator propagator in sdt.Elements<IRevisionPropagator>()) {
                    propagator.SetRevision(sdt.Revision);
                }
            }

            // Children are detached before the control is replaced by them.
            List<IDocxContent> children = sdt.Elements().ToList();
            children.Remove();
            sdt.ReplaceWith(children);
        }
    }

    private static bool IsDroppableSdt(Sdt sdt) {
        // Droppable means no type, or EmptySdtType, and no data binding property.
        return sdt.Properties.Type is null or EmptySdtType && !sdt.Properties.Any((StyleProperty p) => p is SdtDataBinding);
    }

    /// <summary>
    /// Expands a complex field back into begin/(separate)/end fldChar elements.
    /// </summary>
    private static void TransformToFldChars(ComplexField a) {
        // Lock, dirty, field data and run style go only on begin; separate and end carry just the
        // revision.
        FldChar begin = new FldChar(
            FldCharType.Begin,
            a.Lock,
            a.Dirty,
            a.FldData
        ) {
            Revision = a.Revision,
            Style = a.RunStyle,
            RedlineHidden = a.RedlineHidden,
        };
        FldChar separate = new FldChar(FldCharType.Separate) {
            Revision = a.Revision,
        };
        FldChar end = new FldChar(FldCharType.End) {
            Revision = a.Revision,
        };
        // This list replaces the field's parent at the end; the last container in it is always
        // where following nodes are appended.
        List<IDocxContent> paragraphs = new List<IDocxContent> { a.Parent.CloneWithoutChildren() };
        IDocxContent[] contentBeforeField = (a.Parent.ChildrenBetweenExclusive(null, a)).ToArray();
        contentBeforeField.Remove();
        DocxContentContainer docxContentContainer = paragraphs.OfType<DocxContentContainer>().Last();
        docxContentContainer.Add(contentBeforeField);
        docxContentContainer.Add(begin);
        DocxContentContainer instructions = a.Instructions;
        // Instruction text takes the field's run style, matching the style stored from begin in
        // Preprocess.
        instructions.Descendants<InstrText>().ForEach(delegate(InstrText instr) {
            instr.SetStyle(a.RunStyle);
        });
        if (instructions.Elements().Any()) {
            // The first instruction paragraph is unwrapped into the paragraph holding begin so the
            // field starts inline; later instruction paragraphs become separate entries of
            // paragraphs.
            IDocxContent[] firstInstructions = ((DocxContentContainer)a.Instructions.FirstChild).Elements().ToArray();
            firstInstructions.Remove();
            docxContentContainer.Add(firstInstructions);
            IDocxContent[] laterInstructions = a.Instructions.Elements().Skip(1).ToArray();
            laterInstructions.Remove();
            paragraphs.AddRange(laterInstructions);
        }

        // Now the last instruction paragraph if there were several, else still the first
        // paragraph.
        docxContentContainer = paragraphs.OfType<DocxContentContainer>().Last();
        IDocxContent[] content = a.Content.ToArray();
        content.Remove();
        IDocxContent[] contentAfterField = a.Parent.ChildrenBetweenExclusive(a, null).ToArray();
        contentAfterField.Remove();
        // With no result content no separate marker is written, the same shape Preprocess reads
        // when separate is missing.
        if (!content.Any()) {
            docxContentContainer.Add(end);
            docxContentContainer.Add(contentAfterField);
        }
        else {
            docxContentContainer.Add(separate);
            // The first result paragraph is merged inline and the rest follow as their own
            // paragraphs; two instruction paragraphs and one result paragraph give two paragraphs,
            // the second holding instructions, separate, result, end and the trailing text.
            IDocxContent[] firstContent = ((DocxContentContainer)content.First()).Elements().ToArray();
            firstContent.Remove();
            docxContentContainer.Add(firstContent);
            paragraphs.AddRange(content.Skip(1));
            docxContentContainer = paragraphs.OfType<DocxContentContainer>().Last();
            docxContentContainer.Add(end);
            docxContentContainer.Add(contentAfterField);
        }

        // Only when the field was split over more than one paragraph.
        if (paragraphs.Count != 1 && paragraphs[0] is Paragraph paragraph && a.Instructions.FirstChild is Paragraph source) {
            // propagate paragraph marker revision info of the first instruction paragraph
            // to the first resulting paragraph.
            paragraph.SetParagraphMarkerRevision(source.ParagraphMarkerRevision);
        }

        a.Parent.ReplaceWith(paragraphs);
    }

    private static Paragraph CreateUnnumberedParagraphFrom(Paragraph a) {
        Paragraph obj = (Paragraph)a.CloneWithoutChildren();
        // NumId 0 turns numbering off, and the cached numbering values are cleared to match.
        obj.Style = obj.Style.WithProperty(new NumPr(new NumId("0"), null));
        obj.PreviousNumberingValue = null;
        obj.CurrentNumberingValue = null;
        obj.PreviousAbstractNumId = null;
        obj.CurrentAbstractNumId = null;
        obj.PreviousNumPath = null;
        obj.CurrentNumPath = null;
        return obj;
    }

    static TransformComplexFields() {
        Log = LogManager.GetLogger(typeof(TransformComplexFields));
    }

    /// <summary>
    /// Collects the markers of one field while FindComplexFields scans.
    /// </summary>
    private class FieldChars {
        public FldChar Begin { get; }

        public FldChar? Separate { get; set; }

        public FldChar? End { get; set; }

        public FieldChars(FldChar begin) {
            Begin = begin;
        }

        public void Deconstruct(out FldChar begin, out FldChar? separate, out FldChar? end) {
            begin = Begin;
            separate = Separate;
            end = End;
        }

        public FieldChars AssertValid() {
            Assert.That(Begin.Type == FldCharType.Begin, "Begin.Type == FldCharType.Begin");
            Assert.That(Separate == null || Separate.Type == FldCharType.Separate, "Separate is null || Separate.Type == FldCharType.Separate");
            Assert.That(End != null && End.Type == FldCharType.End, "End is not null && End.Type == FldCharType.End");
            // Both markers must share a revision type because the field keeps only begin's
            // revision.
            Assert.That(Begin.Revision?.GetType() == End!.Revision?.GetType(), "Begin.Revision?.GetType() == End!.Revision?.GetType()");
            return this;
        }
    }

    private static IEnumerable<FieldChars> FindComplexFields(DocxContentContainer a) {
        // Each open begin is pushed, so separate and end attach to the innermost open field;
        // begins still open when the scan ends are never yielded.
        Stack<FieldChars> stack = new Stack<FieldChars>();
        foreach (FldChar item in a.Descendants<FldChar>()) {
            switch (item.Type) {
                case FldCharType.Begin:
                    stack.Push(new FieldChars(item));
                    break;
                case FldCharType.Separate when stack.Any():
                    stack.Peek().Separate = item;
                    break;
                case FldCharType.End when stack.Any():
                    stack.Peek().End = item;
                    // For begin A, begin B, end B, separate A, end A this yields B first, then A.
                    yield return stack.Pop().AssertValid();
                    break;
                default:
                    Log.Warn("Document contains invalid complex field");
                    break;
            }
        }
    }
}
