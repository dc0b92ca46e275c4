/*
 * Gathers consecutive paragraph children into one pending segment of a single type, delete or
 * insert. TryAdd sorts each element and reports whether it was taken, ignored, or conflicts with
 * the pending type, so the caller knows when to close a segment. The type is fixed by the first
 * qualifying w:del, w:ins or inline-numbering element. ToSegment needs that type to build the
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.State;

namespace Lornetec.Docx.Compare.Moves;

internal class SegmentBuilder
{
    /// <summary>
    /// Stays null until a typed element is added. Zero-weight elements alone leave it null, so
    /// IsValid stays false.
    /// </summary>
    private SegmentType? _type;
    private readonly List<IReadOnlyXElement> _elements =
        new List<IReadOnlyXElement>();
    private readonly IReadOnlyDocxPart _part;
    private readonly ComparisonState _state;

    public SegmentBuilder(
        IReadOnlyDocxPart part,
        ComparisonState state)
    {
        this._part = part;
        this._state = state;
    }
    public bool IsValid() => this._type != null;

    /// <summary>
    /// Added means the element was kept. Skip means it does not belong to a segment.
    /// ConflictingType means it has the opposite type and was not added. StyleElement means it is
    /// ignored without ending the segment.
    /// </summary>
    public enum AddResponse
    {
        Added,
        Skip,
        ConflictingType,
        StyleElement
    }

    /// <summary>
    /// These property subtrees are left out of the basic-content check on w:del and w:ins.
    /// </summary>
    private static readonly XName[] _styleChildren =
    {
        XNames.W.pPr,
        XNames.W.rPr,
    };

    public AddResponse TryAdd(IReadOnlyXElement element)
    {
        // Zero-weight elements join the pending segment without setting or checking its type.
        if (element.Name.IsAnyOf(MarkupClass.ZeroWeightElements))
        {
            this._elements.Add(element);
            return AddResponse.Added;
        }
        else if (element.Name.IsAnyOf(MarkupClass.StyleElements))
        {
            return AddResponse.StyleElement;
        }
        else if (element.Name.IsAnyOf(XNames.W.del, XNames.W.ins))
        {
            // A del or ins qualifies only if the descendants returned, with pPr and rPr filtered
            // out, are all basic content. Anything else is skipped.
            if (!element.Descendants(null, e => !e.Name.IsAnyOf(_styleChildren))
                    .All(d => d.Name.IsAnyOf(MarkupClass.BasicContent)))
            {
                return AddResponse.Skip;
            }
            // A run carrying the hiddenText annotation disqualifies the whole wrapper.
            if (element.DescendantsAndSelf(XNames.W.r).Any(r => r.Attribute(DR.hiddenText) != null))
            {
                return AddResponse.Skip;
            }
            var type = element.Name == XNames.W.del
                ? SegmentType.Delete
                : SegmentType.Insert;
            // On a type mismatch the element is not added. The caller must close the current
            // segment and offer the element again.
            if (this._type != null && type != this._type)
            {
                return AddResponse.ConflictingType;
            }
            this._elements.Add(element);
            this._type = type;
            return AddResponse.Added;
        }
        else if (element.Name == DR.inlineNumbering)
        {
            // Inline numbering takes its type from the change-type annotation. Any change type
            // other than delete or insert is skipped.
            var changeType = ChangeTypeAnnotations.Read(
                element,
                DR.changeType);
            SegmentType? type = changeType switch
            {
                ChangeType.Delete => SegmentType.Delete,
                ChangeType.Insert => SegmentType.Insert,
                _ => null
            };
            if (type == null)
            {
                return AddResponse.Skip;
            }
            if (this._type != null && type != this._type)
            {
                return AddResponse.ConflictingType;
            }
            this._elements.Add(element);
            this._type = type.Value;
            return AddResponse.Added;
        }
        else
        {
            return AddResponse.Skip;
        }
    }

    /// <summary>
    /// Throws IndeterminateSegmentException when no type was ever set, then builds a delete or an
    /// insert segment to match the type.
    /// </summary>
    public Segment ToSegment(int startCharacterIndex, int depth)
    {
        if (this._type == null)
        {
            throw new IndeterminateSegmentException();
        }

        var segment = this._type switch
        {
            SegmentType.Delete => Segment.FromDelete(
                this._elements,
                this._part,
                this._state,
                startCharacterIndex,
                depth),
            SegmentType.Insert => Segment.FromInsert(
                this._elements,
                this._part,
                this._state,
                startCharacterIndex,
                depth),
            _ => throw new InvalidCaseException(this._type)
        };

        return segment;
    }
}

public class IndeterminateSegmentException : Exception { }
