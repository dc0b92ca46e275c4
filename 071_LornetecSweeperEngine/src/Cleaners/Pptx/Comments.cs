/*
 * Reports and, depending on policy, deletes the comments attached to slides. Each slide's comments
 * part is parsed for "cm" elements. Each comment's authorId is resolved against the
 * presentation-level comment authors part, and its "dt" attribute goes through the injected date
 * formatter. Scan reports every comment from the lazy GetCommentsInfo sequence. Clean asks the
 * policy once for the Comments kind. Under Preserve it only reports; otherwise it reports each
 * comment with the action and, for Remove or StringReplace, deletes that slide's whole comments
 * part while leaving the authors part in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class Comments(IDateFormatter dateFormatter) : IStep
{
    private readonly IDateFormatter _dateFormatter = dateFormatter;

    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var comment in GetCommentsInfo(doc))
        {
            report.Add(new MetadataEntry.Comments(
                comment.Author,
                comment.Date
            ));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // The action is decided once per document, so every comment on every slide gets the same
        // action.
        var action = policy.GetAction(report.Path, MetadataKind.Comments);

        if (action is CleaningAction.Preserve)
        {
            foreach (var comment in GetCommentsInfo(doc))
            {
                report.Add(new MetadataEntry.Comments(comment.Author, comment.Date), action);
            }

            return;
        }

        // A document without a presentation part gives an empty sequence, so nothing is reported
        // or deleted.
        foreach (var slidePart in doc.PresentationPart?.SlideParts ?? [])
        {
            var commentsPart = slidePart.SlideCommentsPart;

            if (commentsPart is null)
            {
                continue;
            }

            var xml = XmlHelpers.Load(commentsPart);

            if (xml?.Root is null)
            {
                // The part exists but is empty.
                continue;
            }

            var authors = GetAuthors(doc);
            // Matching on the local name alone picks up "cm" elements whatever namespace they are
            // in.
            var comments = xml.Root.Descendants()
                .Where(static e => e.Name.LocalName == "cm")
                .ToList();

            foreach (var comment in comments)
            {
                var authorId = comment.Attribute("authorId")?.Value;
                // A comment with no authorId, or an id missing from the authors map, is reported
                // with a null author instead of failing.
                var author = authorId is not null && authors.TryGetValue(authorId, out var a) ? a : null;
                var date = _dateFormatter.FormatDate(comment.Attribute("dt")?.Value);

                report.Add(new MetadataEntry.Comments(author, date), action);
            }

            // Under any other non-Preserve action the part stays in place, but its comments have
            // still been reported with that action above.
            if (action is CleaningAction.Remove or CleaningAction.StringReplace)
            {
                // The whole part is dropped rather than individual elements, so StringReplace has
                // the same effect here as Remove.
                slidePart.DeletePart(commentsPart);
            }
        }
    }

    /// <summary>
    /// As an iterator, this runs nothing, including GetAuthors, until the caller first enumerates
    /// it.
    /// </summary>
    private IEnumerable<CommentInfo> GetCommentsInfo(PresentationDocument doc)
    {
        var authors = GetAuthors(doc);

        foreach (var slidePart in doc.PresentationPart?.SlideParts ?? [])
        {
            var commentsPart = slidePart.SlideCommentsPart;

            if (commentsPart is null)
            {
                continue;
            }

            var xml = XmlHelpers.Load(commentsPart);

            if (xml?.Root is null)
            {
                // The part exists but is empty.
                continue;
            }

            var comments = xml.Root.Descendants()
                .Where(static e => e.Name.LocalName == "cm");

            foreach (var comment in comments)
            {
                var authorId = comment.Attribute("authorId")?.Value;
                var author = authorId is not null && authors.TryGetValue(authorId, out var a) ? a : null;
                var date = _dateFormatter.FormatDate(comment.Attribute("dt")?.Value);

                yield return new(author, date);
            }
        }
    }

    /// <summary>
    /// Maps author id to display name from the presentation's comment authors part; a missing or
    /// empty part gives an empty map. Elements without an id are skipped, a missing name is stored
    /// as null, and a repeated id makes ToDictionary throw ArgumentException.
    /// </summary>
    private static Dictionary<string, string> GetAuthors(PresentationDocument doc)
    {
        var xml = XmlHelpers.Load(doc.PresentationPart?.CommentAuthorsPart);

        if (xml?.Root is null)
        {
            return [];
        }

        return xml.Root.Descendants()
            .Where(static e => e.Name.LocalName == "cmAuthor"
                && e.Attribute("id")?.Value is not null)
            .ToDictionary(
                e => e.Attribute("id")!.Value,
                e => e.Attribute("name")?.Value!
            );
    }

    private sealed record CommentInfo(
        string? Author,
        string? Date
    );
}
