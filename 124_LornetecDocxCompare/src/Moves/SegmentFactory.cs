/*
 * Walks every w:p in the main part and feeds each child to the current builder, yielding a segment
 * whenever the builder is closed. A running character offset, _segmentStart, is shared across
 * segments and paragraphs, so each segment's start follows the text before it. Segments without
 * atoms are dropped, and the remaining segments are split by type into two padded collections.
 * Neither the offset nor the builder is reset between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using ValueTuple = System.ValueTuple<
    Lornetec.Docx.Compare.Moves.PaddedSegmentCollection,
    Lornetec.Docx.Compare.Moves.PaddedSegmentCollection
>;

namespace Lornetec.Docx.Compare.Moves;

internal class SegmentFactory
{
    private int _segmentStart = 0;
    private readonly IReadOnlyDocxDocument _document;
    private readonly ComparisonState _state;
    private SegmentBuilder _currentBuilder;

    public SegmentFactory(IReadOnlyDocxDocument document, ComparisonState state)
    {
        this._document = document;
        this._state = state;
        this._currentBuilder = this.CreateEmptyBuilder();
    }

    private SegmentBuilder CreateEmptyBuilder()
    {
        return new SegmentBuilder(
            this._document.MainDocxPart,
            this._state);
    }

    public ValueTuple GetSegmentsInDocument()
    {
        var (insertSegments, deleteSegments) =
            this._document.MainDocxPart.XRoot
                .Descendants(XNames.W.p)
                .SelectMany(this.GetSegments)
                .Where(segment => segment.OriginalAtoms.Any())
                .Partition(
                    segment => segment.Type == SegmentType.Delete
                );
        var insertSegmentCollection = new PaddedSegmentCollection(insertSegments, this._state);
        var deleteSegmentCollection = new PaddedSegmentCollection(deleteSegments, this._state);
        return (insertSegmentCollection, deleteSegmentCollection);
    }

    private IEnumerable<Segment> GetSegments(IReadOnlyXElement paragraph)
    {
        // Depth is the paragraph's ancestor count; a paragraph under document/body has depth 2.
        var depth = paragraph.Ancestors().Count();
        foreach (var runOrWrapper in paragraph.Elements())
        {
            var response = this._currentBuilder.TryAdd(runOrWrapper);
            switch (response)
            {
                case SegmentBuilder.AddResponse.Added:
                    break;
                // Any pending segment is closed first. The skipped element's text length is then
                // added to the offset, so offsets still count unsegmented text.
                case SegmentBuilder.AddResponse.Skip:
                    if (this._currentBuilder.IsValid())
                    {
                        yield return this.SegmentFromCurrentBuilder(depth);
                    }
                    this._segmentStart += SegmentFactory.TextLength(runOrWrapper);
                    break;
                // Closes the segment, then retries the element on the fresh builder, where no
                // conflict is possible.
                case SegmentBuilder.AddResponse.ConflictingType:
                    yield return this.SegmentFromCurrentBuilder(depth);
                    this._currentBuilder.TryAdd(runOrWrapper);
                    break;
                // Style elements are neither added to the segment nor counted in the offset.
                case SegmentBuilder.AddResponse.StyleElement:
                    break;
                default:
                    throw new InvalidCaseException(runOrWrapper);
            }
        }
        // A typed segment is closed at paragraph end. A builder holding only zero-weight elements
        // is not valid, so it carries over into the next paragraph.
        if (this._currentBuilder.IsValid())
        {
            yield return this.SegmentFromCurrentBuilder(depth);
        }
    }

    private Segment SegmentFromCurrentBuilder(int depth)
    {
        var segment = this._currentBuilder.ToSegment(
            this._segmentStart,
            depth);
        this._currentBuilder = this.CreateEmptyBuilder();
        // The next segment starts just after this one; an end of 13 gives a start of 14.
        this._segmentStart = segment.EndCharacterIndex + 1;
        return segment;
    }

    /// <summary>
    /// Each child of a run counts 1, except w:t, which counts its text length. For example, rPr
    /// plus t "abc" plus a tab gives 1 + 3 + 1 = 5.
    /// </summary>
    private static int TextLength(IReadOnlyXElement e)
    {
        return e.DescendantsAndSelf(XNames.W.r)
            .SelectMany(r => r.Elements())
            .Sum(e => e.Name == XNames.W.t
            ? e.Value.Length
            : 1);
    }
}
