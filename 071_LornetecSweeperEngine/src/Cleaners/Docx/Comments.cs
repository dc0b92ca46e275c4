/*
 * Reports and cleans the comments of a DOCX document as one step. Scan reports the author and the
 * formatted date of each w:comment in the comments part. Clean asks the policy for three actions:
 * one for whole comments, one for authors and one for dates. The combination picks one path:
 * report only, clean each attribute, or remove the comments together with their extended,
 * extensible and id maps and the comment references in every content part. When there is no
 * comments part, both methods return without reporting anything.
 */
using System;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal class Comments(IDateFormatter dateFormatter) : IStep
{
    private readonly IDateFormatter _dateFormatter = dateFormatter;

    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var commentsXml = doc.MainDocxPart.CommentsPart?.XRoot;
        if (commentsXml == null)
        {
            return;
        }

        // Each w:comment at any depth gives one entry, and an absent attribute passes null onward.
        foreach (var element in commentsXml.Descendants(XNames.W.comment))
        {
            var entry = new MetadataEntry.Comments(
                element.Attribute(XNames.W.author)?.Value,
                _dateFormatter.FormatDate(element.Attribute(XNames.W.date)?.Value)
            );
            report.Add(entry);
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var commentsXml = doc.MainDocxPart?.CommentsPart?.XRoot;
        if (commentsXml == null)
        {
            return;
        }

        // The list is built once so the Remove path can first report these elements and then
        // delete the same set.
        var comments = ((XElement)commentsXml).Descendants(XNames.W.comment).ToList();
        var actionAll = policy.GetAction(report.Path, MetadataKind.Comments);
        var actionAuthor = policy.GetAction(report.Path, MetadataKind.CommentsAuthor);
        var actionDate = policy.GetAction(report.Path, MetadataKind.CommentsDate);
        // Case order matters here. The all-Preserve tuple must come before (Preserve, _, _), or it
        // would never match. For example, (Preserve, Remove, Preserve) takes the second case,
        // which strips authors and keeps dates.
        switch (actionAll, actionAuthor, actionDate)
        {
            case (CleaningAction.Preserve, CleaningAction.Preserve, CleaningAction.Preserve):
                foreach (var comment in comments)
                {
                    // On this path the XML is left untouched, and only the author is reported,
                    // with a null date.
                    var entry = new MetadataEntry.Comments(comment.Attribute(XNames.W.author)?.Value, null);
                    report.Add(entry, actionAll);
                }

                break;
            case (CleaningAction.Preserve, _, _):
                foreach (var element in comments)
                {
                    CleanAttribute(
                        element,
                        XNames.W.author,
                        s => new MetadataEntry.CommentsAuthor(s),
                        actionAuthor,
                        report
                    );
                    CleanAttribute(
                        element,
                        XNames.W.date,
                        s => new MetadataEntry.CommentsDate(_dateFormatter.FormatDate(s)),
                        actionDate,
                        report
                    );
                }

                break;
            case (CleaningAction.Remove, _, _):
                foreach (var element in comments)
                {
                    // The authors are read and reported before the elements are deleted below, so
                    // the report still holds them.
                    var entry = new MetadataEntry.Comments(element.Attribute(XNames.W.author)?.Value, null);
                    report.Add(entry, actionAll);
                }

                comments.Remove();

                // Also remove extra comments map
                var commentsExtendedMap = doc.MainDocxPart?.CommentsExtendedPart?.XRoot;
                ((XElement?)commentsExtendedMap)?.Descendants(XNames.W15.commentsEx).Remove();

                // Also remove extra comments map
                var commentsExtensibleMap = doc.MainDocxPart?.CommentsExtensiblePart?.XRoot;
                ((XElement?)commentsExtensibleMap)?.Descendants(XNames.W16cex.commentExtensible).Remove();

                // Also remove extra comments id map
                var commentsIdMap = doc.MainDocxPart?.CommentIdsPart?.XRoot;
                ((XElement?)commentsIdMap)?.Descendants(XNames.W16cid.commentId).Remove();

                // Each content part then loses its references to comments, because the comments
                // they pointed to no longer exist.
                foreach (var docxPart in doc.ContentParts)
                {
                    RemoveComments(docxPart);
                }

                break;
            case (CleaningAction.StringReplace, _, _):
                // StringReplace has no meaning for whole comments, so this combination throws.
                throw new InvalidOperationException();
        }
    }

    private static void RemoveComments(DocxPart part)
    {
        var contentsXml = part.XRoot;
        if (contentsXml == null)
        {
            return;
        }

        // all direct comment references from the contents part are removed.
        contentsXml.Descendants()
            .Where(e => MarkupClass.CommentReferences.Contains(e.Name))
            .Remove();
    }

    /// <summary>
    /// Applies one action to one attribute. An absent or empty attribute is skipped and is not
    /// reported.
    /// </summary>
    private static void CleanAttribute(
        XElement element,
        XName attrName,
        Func<string, MetadataEntry> toEntry,
        CleaningAction action,
        FileCleaningBuilder report)
    {
        var attr = element.Attribute(attrName);
        if (attr == null)
        {
            return;
        }

        var value = attr.Value;
        if (value.IsNullOrEmpty())
        {
            return;
        }

        // The entry is built from the value before it changes, so a removed or replaced value is
        // still reported as it was. The date lambda formats it at this point.
        var entry = toEntry(value.AssertNotNull());
        switch (action)
        {
            case CleaningAction.Preserve:
                // no-op 
                break;
            case CleaningAction.Remove:
                attr.Remove();
                break;
            case CleaningAction.StringReplace stringReplace:
                attr.SetValue(stringReplace.Value);
                break;
        }

        // Every non-empty attribute is reported with its action, Preserve included.
        report.Add(entry, action);
    }
}
