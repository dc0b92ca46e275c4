/*
 * Turns Office Math elements into the model's math content objects. Parse hands each element to
 * ParseCore, which picks a case by the element's local name. That case reads the property element
 * and any tracked revision through ParseProperties. It then sends each child slot, such as e, num
 * or sub, back to the global parser, so math nested inside a slot is parsed by that parser.
 * ParseElement fills a slot that holds one child and ParseElements fills a slot that may repeat;
 * both put in an empty default when the slot is missing. A revision found under ctrlPr is taken
 * off a clone of the property element and set on the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers.Math;

/// <summary>
/// Builds one math content object per math element, keeping the element's properties and, where
/// present, its revision.
/// </summary>
internal class MathElementParser : IParser
{
    /// <summary>
    /// Child slots are parsed through this parser, so the content found inside e, num, sub and the
    /// other slots depends on it, not on this class.
    /// </summary>
    private IParser globalParser;
    private readonly ContentRevisionFactory revisionFactory;

    public MathElementParser(IParser globalParser, ParseState state)
    {
        this.globalParser = globalParser;
        // Each instance gets its own revision factory, built from the parse state passed in.
        revisionFactory = new ContentRevisionFactory(state);
    }

    /// <summary>
    /// Because this is an iterator, ParseCore runs only when the result is enumerated. An unknown
    /// element name or a malformed slot therefore throws during enumeration, not at the call.
    /// Exactly one item is yielded per element.
    /// </summary>
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        yield return ParseCore(element, part);
    }

    private IDocxContent ParseCore(IReadOnlyXElement element, IModelPartContext part)
    {
        // Only the local name is compared, so the element's namespace is not checked here. Each
        // case reads its matching ...Pr property element before parsing its child slots.
        switch (element.Name.LocalName)
        {
            case "acc":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.accPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathAccent(e, properties).SetRevision(revision);
            }
            case "bar":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.barPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathBar(e, properties).SetRevision(revision);
            }
            case "box":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.boxPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathBox(e, properties).SetRevision(revision);
            }
            case "borderBox":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.borderBoxPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathBorderBox(e, properties).SetRevision(revision);
            }
            case "d":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.dPr);
                var e = ParseElements<MathArgument>(element, XNames.M.e, part);
                return new MathDelimiter(e, properties).SetRevision(revision);
            }
            case "eqArr":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.eqArrPr);
                var e = ParseElements<MathArgument>(element, XNames.M.e, part);
                return new MathEqArray(e, properties).SetRevision(revision);
            }
            case "f":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.fPr);
                var num = ParseElement<MathNumerator>(element, XNames.M.num, part);
                var den = ParseElement<MathDenominator>(element, XNames.M.den, part);
                return new MathFraction(num, den, properties).SetRevision(revision);
            }
            case "func":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.funcPr);
                var fname = ParseElement<MathFuncName>(element, XNames.M.fName, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathFunc(fname, e, properties).SetRevision(revision);
            }
            case "groupChr":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.groupChrPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathGroupChr(e, properties).SetRevision(revision);
            }
            case "limLow":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.limLowPr);
                var lim = ParseElement<MathLim>(element, XNames.M.lim, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathLimLow(e, lim, properties).SetRevision(revision);
            }
            case "limUpp":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.limUppPr);
                var lim = ParseElement<MathLim>(element, XNames.M.lim, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathLimUpp(e, lim, properties).SetRevision(revision);
            }
            // A matrix row has no property element of its own, so this is the one case that reads
            // no revision and does not call SetRevision.
            case "mr":
            {
                var e = ParseElements<MathArgument>(element, XNames.M.e, part);
                return new MathMatrixRow(e);
            }
            case "m":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.mPr);
                // Rows come back through the global parser and are kept only if they are
                // MathMatrixRow objects, so each m:mr has to reach the mr case above to count as a
                // row.
                var mr = ParseElements<MathMatrixRow>(element, XNames.M.mr, part);
                return new MathMatrix(mr, properties).SetRevision(revision);
            }
            case "nary":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.naryPr);
                var sub = ParseElement<MathSub>(element, XNames.M.sub, part);
                var sup = ParseElement<MathSup>(element, XNames.M.sup, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathNArray(sub, sup, e, properties).SetRevision(revision);
            }
            case "phant":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.phantPr);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathPhantomObject(e, properties).SetRevision(revision);
            }
            case "rad":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.radPr);
                var deg = ParseElement<MathDegree>(element, XNames.M.deg, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);
                return new MathRadical(deg, e, properties).SetRevision(revision);
            }
            case "sPre":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.sPrePr);
                var sub = ParseElement<MathSub>(element, XNames.M.sub, part);
                var sup = ParseElement<MathSup>(element, XNames.M.sup, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);

                return new MathSPre(sub, sup, e, properties).SetRevision(revision);
            }
            case "sSub":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.sSubPr);
                var sub = ParseElement<MathSub>(element, XNames.M.sub, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);

                return new MathSSub(e, sub, properties).SetRevision(revision);
            }
            case "sSubSup":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.sSubSupPr);
                var sub = ParseElement<MathSub>(element, XNames.M.sub, part);
                var sup = ParseElement<MathSup>(element, XNames.M.sup, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);

                return new MathSSubSup(e, sub, sup, properties).SetRevision(revision);
            }
            case "sSup":
            {
                var (properties, revision) = ParseProperties(element, XNames.M.sSupPr);
                var sup = ParseElement<MathSup>(element, XNames.M.sup, part);
                var e = ParseElement<MathArgument>(element, XNames.M.e, part);

                return new MathSSup(e, sup, properties).SetRevision(revision);
            }
            default:
                // Any name not listed above ends here, including the slot elements such as m:e,
                // m:num or m:sub themselves.
                throw new ArgumentOutOfRangeException(nameof(element));
        }
    }

    /// <summary>
    /// Parses a slot that may appear at most once. Every child element with the name is parsed, and
    /// the count that matters is of parsed results, not of elements. With none, a fresh empty T is
    /// returned, which is how an empty m:e in Word output is kept. With one, the result is cast to
    /// T, which throws if the parser produced another type. With two or more, ParseException is
    /// thrown.
    /// </summary>
    private T ParseElement<T>(IReadOnlyXElement element, XName name, IModelPartContext part)
        where T : MathArgument, new()
    {
        var results = element.Elements(name)
            .SelectMany(e => globalParser.Parse(e, part))
            .ToArray();

        // If there are no argument, create an empty element. MS Word uses these "empty" elements. Example:
        // <m:func>
        //     <m:fName ...><w:r><w:t>f</w:t><w:r></m:fName>
        //     <m:e />
        // </m:func>
        return results.Length switch
        {
            0 => new T
            {
                // This is an under-specified element.
            },
            1 => (T)results[0],
            _ => throw new ParseException("expected only one element")
        };
    }

    /// <summary>
    /// Parses a slot that may repeat, such as the arguments of a delimiter or equation array, or
    /// the rows of a matrix.
    /// </summary>
    private IEnumerable<T> ParseElements<T>(IReadOnlyXElement element, XName name, IModelPartContext part)
        where T : IDocxContent, new()
    {
        // Results that are not T are dropped by OfType rather than raising an error. If nothing
        // remains, a single default T stands in, so a delimiter with no m:e still ends up with one
        // argument.
        var results = element.Elements(name)
            .SelectMany(e => globalParser.Parse(e, part))
            .OfType<T>()
            .ToArray();

        return results.Length == 0 ? [new T()] : results;
    }

    /// <summary>
    /// Returns the properties wrapper together with the revision carried by a w:ins or w:del found
    /// under the element's ctrlPr, or null when there is none.
    /// </summary>
    private (MathElementProperties, Revision?) ParseProperties(IReadOnlyXElement element, XName name)
    {
        var elementP = element.Element(name);
        if (elementP is null)
        {
            // With no property element, the properties are built from a null element and the
            // expected name only, and the revision is null.
            return (new MathElementProperties(elementP, name), null);
        }

        // If there are properties related to revision parse them
        var revisionRunPropertiesElements = elementP.Element(XNames.M.ctrlPr)?
            .Descendants()
            .Where(static d => d.Name.IsAnyOf(XNames.W.del, XNames.W.ins)).ToList();

        // When ctrlPr is absent the ?. chain yields null. That null, like an empty list, means the
        // property element is used as it stands, with no revision.
        if (revisionRunPropertiesElements.IsNullOrEmpty())
        {
            return (new MathElementProperties(elementP, name), null);
        }

        // Clone the element and remove ctrlPr.
        var clone = elementP.Clone();
        // Working on a clone leaves the source tree unchanged while the wrapper is unpicked.
        // ctrlPr is present in the clone because it was found in the original.
        var ctrl = clone.Element(XNames.M.ctrlPr).AssertNotNull();

        // ctrlPr has exactly one child, we need to remove it
        var innerElement = ctrl.Elements().Single();
        // Single throws unless ctrlPr has exactly one child element. That child is taken as the
        // w:ins or w:del wrapper and is detached from ctrlPr.
        innerElement.Remove();

        // find and remove inner children of w:del or w:ins
        var revisionInnerElements = innerElement.Elements().ToList();
        // The wrapper's children are detached from it and then appended to ctrlPr, so ctrlPr >
        // w:ins > w:rPr becomes ctrlPr > w:rPr in the clone.
        revisionInnerElements.Remove();

        // add back all the inner element of del, ins
        ctrl.Add(revisionInnerElements);

        // By this point the wrapper has no children left, so the revision factory sees only its
        // own name and attributes. The properties are built from the unwrapped clone.
        return (new MathElementProperties(clone, name), revisionFactory.ParseRevision(innerElement));
    }
}
