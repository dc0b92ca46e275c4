/*
 * Wraps a run of paragraph children that are all deleted or all inserted. It keeps the original
 * elements and an atom encoding of their content, and records the inclusive character range those
 * atoms cover along with the paragraph depth. Instances come only from FromDelete or FromInsert,
 * which encode the content with revisions rejected or accepted. ReplaceWith later swaps the
 * original markup in the tree for new markup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Moves;

internal sealed class Segment
{
    private readonly SegmentType _type;
    private readonly IReadOnlyList<IReadOnlyXElement> _elements;
    private readonly IReadOnlyList<Atom> _originalAtoms;
    private readonly int _startCharacterIndex;
    private readonly int _endCharacterIndex;
    private readonly int _depth;

    public SegmentType Type => this._type;
    private IReadOnlyList<IReadOnlyXElement> Elements => this._elements;
    public IReadOnlyList<Atom> OriginalAtoms => this._originalAtoms;
    public int StartCharacterIndex => this._startCharacterIndex;
    public int EndCharacterIndex => this._endCharacterIndex;
    public int Depth => this._depth;

    private Segment(
        SegmentType type,
        IReadOnlyList<IReadOnlyXElement> elements,
        IReadOnlyList<Atom> originalAtoms,
        int startCharacterIndex,
        int endCharacterIndex,
        int depth)
    {
        this._type = type;
        this._elements = elements;
        this._originalAtoms = originalAtoms;
        this._startCharacterIndex = startCharacterIndex;
        this._endCharacterIndex = endCharacterIndex;
        this._depth = depth;
    }

    /// <summary>
    /// The elements must be mutable XElement instances, or the cast fails. The new markup is added
    /// after the last original before the originals are removed, because that last original is the
    /// anchor. An empty element list makes Last throw.
    /// </summary>
    public void ReplaceWith(IEnumerable<IReadOnlyXElement> markup)
    {
        var elements = this.Elements.Cast<XElement>().ToList();
        elements.Last().AddAfterSelf(markup);
        elements.Remove();
    }

    public static Segment FromDelete(
        IEnumerable<IReadOnlyXElement> elements,
        IReadOnlyDocxPart part,
        ComparisonState state,
        int startCharacterIndex,
        int depth)
    {
        // Reuses the input when it is already a read-only list; otherwise it materializes the
        // input so it is enumerated only once.
        var inputElements = elements as IReadOnlyList<IReadOnlyXElement> ?? elements.ToReadOnlyCollection();
        // The deleted content, with its revision rejected, is wrapped in one DR.segment element so
        // the codec encodes it as a single unit.
        var xElement = new XElement(
            DR.segment,
            inputElements.SelectMany(BasicRevisionProcessor.RejectRevision).ToArray());
        // The end index is inclusive. For example, start 10 with 4 atoms gives end 13; no atoms
        // gives end start − 1.
        var atoms = state.XElementCodec.Encode(xElement, part).ToReadOnlyCollection();
        return new Segment(
            SegmentType.Delete,
            inputElements,
            atoms,
            startCharacterIndex, startCharacterIndex + atoms.Count - 1,
            depth);
    }

    public static Segment FromInsert(
        IEnumerable<IReadOnlyXElement> elements,
        IReadOnlyDocxPart part,
        ComparisonState state,
        int startCharacterIndex,
        int depth)
    {
        var inputElements = elements as IReadOnlyList<IReadOnlyXElement> ?? elements.ToReadOnlyCollection();
        // Insert content is encoded with its revision accepted, the mirror of FromDelete.
        var xElement = new XElement(
            DR.segment,
            inputElements.SelectMany(BasicRevisionProcessor.AcceptRevision).ToArray());
        var atoms = state.XElementCodec.Encode(xElement, part).ToReadOnlyCollection();
        return new Segment(
            SegmentType.Insert,
            inputElements,
            atoms,
            startCharacterIndex, startCharacterIndex + atoms.Count - 1,
            depth);
    }

    /// <summary>
    /// The atom values joined in order make up the segment's comparable text.
    /// </summary>
    public string EncodedString() => this.OriginalAtoms.Select(x => x.Value).StringConcat();
    public override string ToString() => $"<{this.Type.ToString()}Segment: {this.EncodedString()}>";
}
