/*
 * Handles footnote marks around a comparison. Preprocess first moves any custom footnote mark text
 * into a DR.numberingValue attribute on its footnoteReference and removes the text element. Then,
 * only when CompareFootnoteNumbering is set, it stamps each reference, its footnote and the
 * footnoteRef marks inside that footnote with the mark from NumberingUtils. Postprocess reads the
 * DR previous and current numbering value attributes on the references. With numbering compared,
 * it turns references and footnoteRefs into plain, deleted, or deleted-plus-inserted mark text;
 * otherwise it only rebuilds custom mark text after each reference.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps;

internal class AddFootnoteReferenceNumbering : IProcessingStep
{
    private readonly DocxCompareConfig m_config;
    /// <summary>
    /// Supplies the revision attributes put on every w:del and w:ins wrapper built in Postprocess.
    /// </summary>
    private readonly DocxCompareConfigHelper m_configHelper;
    /// <summary>
    /// Element names accepted as custom mark text directly after a footnote reference: w:t and
    /// w:delText, filled by the static constructor.
    /// </summary>
    private static readonly HashSet<XName> s_replaceableWNames;

    public AddFootnoteReferenceNumbering(PreprocessingContext context)
    {
        m_config = context.DocxCompareConfig;
        m_configHelper = context.GetConfigHelper();
    }

    public void Preprocess(DocxDocument document)
    {
        // Custom marks are pulled out even when numbering is not compared, because
        // RestoreCustomMark rebuilds the mark text from the numbering attributes in Postprocess.
        ExtractCustomMarks(document.MainDocxPart, document);

        if (!m_config.CompareFootnoteNumbering)
        {
            return;
        }

        AddNumberingElementToFootnoteReferences(document);
    }

    public void Postprocess(DocxDocument document)
    {
        // ToList takes a snapshot, because each reference may be replaced in the tree inside the
        // loop below.
        List<XElement> footnoteElements = document.MainDocxPart.XRoot.Descendants(XNames.W.footnoteReference).ToList();

        if (m_config.CompareFootnoteNumbering)
        {
            foreach (XElement fnEle in footnoteElements)
            {
                ReplaceFootnoteReferenceWithCustomMark(fnEle);
            }

            XElement? footnotesRoot = document.MainDocxPart.FootnotesPart?.XRoot;
            if (footnotesRoot != null)
            {
                // Snapshot again, since every footnoteRef found here is replaced by a text
                // element.
                foreach (XElement fnRef in footnotesRoot.Descendants(XNames.W.footnoteRef).ToList())
                {
                    ReplaceFootnoteRefWithText(fnRef);
                }
            }
        }
        else
        {
            foreach (XElement footnoteElement in footnoteElements)
            {
                RestoreCustomMark(footnoteElement);
            }
        }
    }

    /// <summary>
    /// Only references with customMarkFollows on are changed. The mark comes from the immediately
    /// following sibling when it is w:t or w:delText. For example, a reference followed by a w:t
    /// holding "x" ends up with numberingValue "x", and the w:t is removed. Without such a sibling,
    /// the attribute is set to an empty value.
    /// </summary>
    private static void ExtractCustomMarks(DocxPart part, DocxDocument document)
    {
        foreach (XElement fn in part.XRoot.AssertNotNull().Descendants(XNames.W.footnoteReference).ToList())
        {
            XAttribute? customMarkFollows = fn.Attribute(XNames.W.customMarkFollows);
            if (customMarkFollows != null && Conversions.StOnOffToBool(customMarkFollows))
            {
                // The custom mark text is a sibling inside the same run, so the reference must sit
                // directly in a w:r.
                Assert.That(fn.Parent.AssertNotNull().Name == XNames.W.r, "run.Name == W.r");
                string userMark = "";
                XElement? textElt = fn.NextNode as XElement;
                if (textElt != null && IsValidWName(textElt))
                {
                    userMark = textElt.Value;
                    textElt.Remove();
                }

                fn.SetAttributeValue(DR.numberingValue, userMark);
            }
        }
    }

    private static bool IsValidWName(XElement elt)
    {
        return s_replaceableWNames.Contains(elt.Name);
    }

    /// <summary>
    /// The pairs are materialized before attributes are written. The same mark goes on the body
    /// reference, the matching footnote element, and each footnoteRef inside that footnote, so both
    /// ends of the note carry one value.
    /// </summary>
    private static void AddNumberingElementToFootnoteReferences(DocxDocument document)
    {
        foreach ((XElement fnref, string mark) in NumberingUtils.GetFootnoteMarks(document).ToList())
        {
            // Get corresponding footnote
            var id = FootnoteId.From(fnref);
            document.MainDocxPart.TryGetFootnoteById(id, out XElement? fnelt);
            // A reference whose id has no matching footnote fails this assertion.
            var xelt = fnelt.AssertNotNull();

            // Set value and add it to footnote body
            fnref.SetAttributeValue(DR.numberingValue, mark);
            xelt.SetAttributeValue(DR.numberingValue, mark);

            // Change numbering value of fn refs in footnote body as well
            foreach (XElement fnrefInBody in xelt.Descendants(XNames.W.footnoteRef))
            {
                fnrefInBody.SetAttributeValue(DR.numberingValue, mark);
            }
        }
    }

    /// <summary>
    /// Uses the current value and falls back to the previous one. A missing or empty mark leaves
    /// the reference as a plain automatically numbered marker.
    /// </summary>
    private static void RestoreCustomMark(XElement footnoteReference)
    {
        string? mark = footnoteReference.Attribute(DR.currentNumberingValue)?.Value
            ?? footnoteReference.Attribute(DR.previousNumberingValue)?.Value;

        if (string.IsNullOrEmpty(mark))
        {
            return;
        }

        footnoteReference.SetAttributeValue(XNames.W.customMarkFollows, true);

        // Marks inside deletions must use delText
        XName textName = footnoteReference.Ancestors().Any(a => a.Name == XNames.W.del) ? XNames.W.delText : XNames.W.t;
        footnoteReference.AddAfterSelf(new XElement(textName, mark));
    }

    /// <summary>
    /// The note id carries over as w:id. changeType only picks the text element name for the mark.
    /// The sequence is yielded lazily and is consumed by the ReplaceWith or XElement call that
    /// receives it.
    /// </summary>
    private static IEnumerable<XElement> CreateCustomMarkRun(string? noteId, string? mark, ChangeType changeType)
    {
        // Without a custom mark, a plain {footnoteReference} is the footnote marker.
        // With a custom mark, the {footnoteReference} is flagged with customMarkFollows
        // and followed by the mark's text.
        if (mark == null)
        {
            yield return new XElement(XNames.W.footnoteReference, new XAttribute(XNames.W.id, noteId));
        }
        else
        {
            yield return new XElement(XNames.W.footnoteReference, new XAttribute(XNames.W.id, noteId), new XAttribute(XNames.W.customMarkFollows, true));
            yield return CreateCustomTextMarkRun(mark, changeType);
        }
    }

    private static XElement CreateCustomTextMarkRun(string text, ChangeType changeType)
    {
        // We can assume deleted markers should use delText, and inserted/matched can use normal text
        XName textName = changeType == ChangeType.Delete ? XNames.W.delText : XNames.W.t;
        return new XElement(textName, text);
    }

    /// <summary>
    /// Turns a footnoteRef into literal number text. With only a current value, it becomes w:t;
    /// with only a previous value, w:delText; with equal values, w:t. With different values the
    /// whole run is replaced. For example, previous "2" and current "3" give a w:del run holding
    /// delText "2" followed by a w:ins run holding t "3".
    /// </summary>
    private void ReplaceFootnoteRefWithText(XElement elt)
    {
        string? oldNumbering = elt.Attribute(DR.previousNumberingValue)?.Value;
        string? newNumbering = elt.Attribute(DR.currentNumberingValue)?.Value;

        if (oldNumbering == null && newNumbering == null)
        {
            return;
        }

        if (oldNumbering == null)
        {
            // This is an insert
            elt.ReplaceWith(new XElement(XNames.W.t, newNumbering));
        }
        else if (newNumbering == null)
        {
            // This is a delete
            elt.ReplaceWith(new XElement(XNames.W.delText, oldNumbering));
        }
        else if (oldNumbering == newNumbering)
        {
            // This is a match
            elt.ReplaceWith(new XElement(XNames.W.t, newNumbering));
        }
        else if (oldNumbering != newNumbering)
        {
            // It's a replace. We need some manual run manipulation.
            // Make a deleted run for the old note numbering and an inserted run for the new note numbering.
            XElement runElt = (elt.Parent).AssertNotNull();

            // The original run's rPr is reused in both new runs, so the old and new numbers keep
            // the run's formatting.
            XElement? style = runElt.Element(XNames.W.rPr);

            var del = MakeRunWithStyleAndRunAttrs(XNames.W.del, style, new XElement(XNames.W.delText, oldNumbering));
            var ins = MakeRunWithStyleAndRunAttrs(XNames.W.ins, style, new XElement(XNames.W.t, newNumbering));

            runElt.ReplaceWith(del, ins);
        }
    }

    /// <summary>
    /// Wraps one new w:r, holding the given rPr, any extra run attributes and the content, in a
    /// w:del or w:ins element that carries the revision attributes.
    /// </summary>
    private XElement MakeRunWithStyleAndRunAttrs(XName wrapElementName, XElement? style, XElement content, params XAttribute[] runAttributes)
    {
        return new XElement(
            wrapElementName,
            m_configHelper.GetRevisionAttributes(),
            new XElement(
                XNames.W.r,
                style,
                runAttributes.ToEnumerable(),
                content));
    }

    /// <summary>
    /// Overload for several content elements; it is used for the inserted half of a changed custom
    /// mark, which is a reference plus its text.
    /// </summary>
    private XElement MakeRunWithStyleAndRunAttrs(XName wrapElementName, XElement? style, IEnumerable<XElement> content, params XAttribute[] runAttributes)
    {
        return new XElement(
            wrapElementName,
            m_configHelper.GetRevisionAttributes(),
            new XElement(
                XNames.W.r,
                style,
                runAttributes.ToEnumerable(),
                content));
    }

    /// <summary>
    /// The run built here gets DR.redlineFootnoteMark with the note id. It holds only the mark
    /// text, with no footnoteReference inside.
    /// </summary>
    private XElement BuildDelInstElement(XName elementName, XName textName, XElement? style, string? noteId, string mark)
    {
        return MakeRunWithStyleAndRunAttrs(
            elementName,
            style,
            new XElement(textName, mark),
            new XAttribute(DR.redlineFootnoteMark, noteId));
    }

    /// <summary>
    /// Cases: with neither value, the reference is kept unchanged. With only a current value, it
    /// becomes a flagged reference plus w:t; with only a previous value, a flagged reference plus
    /// w:delText; with equal values, a flagged reference plus w:t. When the values differ, for
    /// example "a" to "b", the whole run becomes a deleted run with delText "a" tagged with the
    /// note id, then an inserted run with a new flagged reference and t "b".
    /// </summary>
    private void ReplaceFootnoteReferenceWithCustomMark(XElement footnoteReference)
    {
        string? noteId = footnoteReference.Attribute(XNames.W.id)?.Value.AssertNotNull();
        string? oldNumbering = footnoteReference.Attribute(DR.previousNumberingValue)?.Value;
        string? newNumbering = footnoteReference.Attribute(DR.currentNumberingValue)?.Value;

        switch (oldNumbering)
        {
            case null when newNumbering == null:
                return;

            case null:
                footnoteReference.ReplaceWith(CreateCustomMarkRun(noteId, newNumbering, ChangeType.Insert));
                return;

            default:
            {
                if (newNumbering == null)
                {
                    footnoteReference.ReplaceWith(CreateCustomMarkRun(noteId, oldNumbering, ChangeType.Delete));
                    return;
                }

                if (oldNumbering == newNumbering)
                {
                    footnoteReference.ReplaceWith(CreateCustomMarkRun(noteId, newNumbering, ChangeType.Match));
                    return;
                }

                // It's a replace. We need some manual run manipulation.
                // Make a deleted run for the old note numbering and an inserted run for the new note numbering.
                XElement runElt = (footnoteReference.Parent).AssertNotNull();
                // The enclosing run itself is replaced, so the parent has to be a w:r.
                Assert.That(runElt.Name == XNames.W.r, "r.Name == W.r");

                XElement? style = runElt.Element(XNames.W.rPr);

                XElement del = BuildDelInstElement(XNames.W.del, XNames.W.delText, style, noteId, oldNumbering);
                XElement ins = MakeRunWithStyleAndRunAttrs(XNames.W.ins, style, CreateCustomMarkRun(noteId, newNumbering, ChangeType.Insert));

                runElt.ReplaceWith(del, ins);
                break;
            }
        }
    }

    static AddFootnoteReferenceNumbering()
    {
        s_replaceableWNames = new HashSet<XName> { XNames.W.t, XNames.W.delText };
    }
}
