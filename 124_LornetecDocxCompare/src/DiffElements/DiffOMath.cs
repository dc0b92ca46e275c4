/*
 * Produces tracked-change XML for a difference between two oMath or oMathPara elements. Each side
 * is first parsed into a math model from its own part. A delete or insert marks the whole model
 * with one revision. A match either runs the structural math comparer or, when a side holds
 * constructs the comparer does not support, compares tree encodings. In that fallback it emits
 * either the right side or a delete followed by an insert. Every path ends in ToXElements, which
 * renumbers the w:del and w:ins ids from the shared revision id manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.Math;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements;

/// <summary>
/// represent a diff between omath or omathpara elements
/// </summary>
internal sealed class DiffOMath : DiffElement
{
    private DiffOMath(IEnumerable<IDiffElement>? children, IReadOnlyXElement? leftParent, IReadOnlyXElement? rightParent, ChangeType changeType)
        : base (children, leftParent, rightParent, changeType)
    {
    }

    public static DiffOMath From(IDifferenceAtom atom)
    {
        return new DiffOMath(null, atom.LeftAtom?.Element, atom.RightAtom?.Element, atom.ChangeType);
    }

    protected override XElement ToXElement(ComparisonState state)
    {
        throw new System.NotImplementedException();
    }

    public override IEnumerable<XElement> ToXElements(ComparisonState state)
    {

        // Either model is null when its element or part is absent; Delete reads only the left,
        // Insert only the right, and Match reads both.
        var leftMath = GetIRevisionPropagator(LeftParent, state.PartContext.LeftPart);
        var rightMath = GetIRevisionPropagator(RightParent, state.PartContext.RightPart);
        
        var xElems = ChangeType switch
        {
            ChangeType.Delete => DeleteXElements(leftMath, state),
            ChangeType.Insert => InsertXElements(rightMath, state),
            ChangeType.Match => MatchXElements(leftMath, rightMath, state),
            _ => throw new InvalidCaseException(ChangeType)
        };

        return xElems;
    }

    private static List<XElement> DeleteXElements(IRevisionPropagator math, ComparisonState state)
    {
        // Date and author come from the configured revision attributes, and SetRevision marks the
        // parsed math as deleted before it is serialised.
        var (date, author) = SelectRevisionAttrs(state);
        var revision = new Revision.Delete(author, date);
        math.SetRevision(revision);
        return ToXElements(math, state);
    }

    private static List<XElement> InsertXElements(IRevisionPropagator math, ComparisonState state)
    {
        var (date, author) = SelectRevisionAttrs(state);
        var revision = new Revision.Insert(author, date);
        math.SetRevision(revision);
        return ToXElements(math, state);
    }

    private static IEnumerable<XElement> MatchXElements(IRevisionPropagator leftMath, IRevisionPropagator rightMath, ComparisonState state)
    {
        // Can't use math diff for unsupported mathml constructs
        if (NeedFallbackDiff(leftMath, rightMath))
        {
            // Identical unsupported trees are treated as unchanged; otherwise the left copy is
            // emitted as deleted, followed by the right copy as inserted.
            if (!IsEquivalent(leftMath, rightMath))
            {
                return DeleteXElements(leftMath, state).Concat(InsertXElements(rightMath, state));
            }

            // equivalent, return the right math, the same as matched
            return ToXElements(rightMath, state);
        }

        var revisionAttrs = SelectRevisionAttrs(state);

        // Both sides must have the same shape; an oMath matched with an oMathPara reaches the
        // throwing arm.
        IDocxContent revisedMath = (leftMath, rightMath) switch
        {
            (OMath l, OMath r) => OMathComparer.Compare(l, r, revisionAttrs),
            (OMathParagraph l, OMathParagraph r) => OMathComparer.Compare(l, r, revisionAttrs),
            _ => throw new MathCompareException("impossible")
        };

        return ToXElements(revisedMath, state);
    }

    private static bool NeedFallbackDiff(IRevisionPropagator l, IRevisionPropagator r)
    {
        // Both models are cast to DocxContentContainer, so each must derive from it; one
        // unsupported side is enough to force the fallback.
        return !((DocxContentContainer)l).IsMathCompareSupported() || !((DocxContentContainer)r).IsMathCompareSupported();
    }
    
    private static bool IsEquivalent(IRevisionPropagator l, IRevisionPropagator r)
    {
        // One encoder context is shared by both encodings so the two strings come from the same
        // context and can be compared character by character; it is disposed on return.
        using var tcx = new TreeEncoderContext();
        return Encode(l, tcx).SequenceEqual(Encode(r, tcx));
    }
    
    private static ReadOnlySpan<char> Encode(IRevisionPropagator math, TreeEncoderContext tcx)
    {
        return math switch
        {
            OMath om => new TreeEncoder<OMath>(om, tcx).GetStringEncoding(om),
            OMathParagraph omp => new TreeEncoder<OMathParagraph>(omp, tcx).GetStringEncoding(omp),
            _ => throw new ArgumentOutOfRangeException(nameof(math), math, null)
        };
    }
    
    private static IRevisionPropagator? GetIRevisionPropagator(IReadOnlyXElement? element, IReadOnlyDocxPart? part)
    {
        if (element is null || part is null)
        {
            return null;
        }
        
        var modelPartContext = ModelPartContext.FromOpc(part.PackagePart);
        return element.Name.LocalName switch
        {
            "oMath" => DocxModelInternals.ParseMath(element, modelPartContext),
            "oMathPara" => DocxModelInternals.ParseMathParagraph(element, modelPartContext),
            _ => throw new MathCompareException("expected oMath or oMathPara")
        };
    }
    
    private static OMathComparer.RevisionAttrs SelectRevisionAttrs(ComparisonState comparisonState)
    {
        var revisionAttrs = comparisonState.ConfigHelper.GetRevisionAttributes().Cast<XAttribute>().ToList();
        // The attributes are read by position: the second is taken as the date and the third as
        // the author, so the list needs at least three entries.
        var date = revisionAttrs[1].Value;
        var author = revisionAttrs[2].Value;
        return new OMathComparer.RevisionAttrs(date, author);
    }

    private static List<XElement> ToXElements(IDocxContent content, ComparisonState state)
    {
        var xml = content.ToXElement(null).ToList();

        // grouped del/ins are not always valid [CT_RevRange]
        foreach (var decendant in xml.SelectMany(e => e.Descendants([XNames.W.del, XNames.W.ins])).ToArray())
        {
            // Each del or ins element that has an id gets a fresh one from the shared manager,
            // keeping ids unique across the output; elements without an id are left as they are.
            decendant.Attribute(XNames.W.id)?.SetValue(state.UniqueIdManager.Revisions.GetNextId());
        }
        
        return xml;
    }
}
