/*
 * Finds XML comment nodes in every package part reachable from a presentation, then either reports
 * them or removes them under a policy. Scan and Clean draw from the same breadth-first walk of the
 * part graph. That walk loads each XML-typed part once and yields every comment together with its
 * part and loaded document. Clean writes a part back only when at least one of its comments was
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class XmlComments : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var comment in EnumerateComments(doc))
        {
            report.Add(new MetadataEntry.XmlComment(comment.Value));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // ToList gathers every comment before any Remove call, so the sequence is not altered
        // while it is being enumerated; grouping by part lets each changed part be saved once.
        foreach (var partGroup in EnumerateCommentsWithPart(doc).ToList().GroupBy(t => t.Part))
        {
            var isXmlModified = false;

            foreach (var (_, _, comment) in partGroup)
            {
                var entry = new MetadataEntry.XmlComment(comment.Value);
                var action = policy.GetAction(report.Path, entry);

                report.Add(entry, action);

                if (action is CleaningAction.Preserve)
                {
                    continue;
                }

                // A string-replace action is handled like removal: the whole comment node is
                // deleted.
                if (action is CleaningAction.Remove or CleaningAction.StringReplace)
                {
                    comment.Remove();
                    isXmlModified = true;
                    continue;
                }

                // Any other action stops cleaning of the whole document with an exception.
                throw new InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
            }

            if (isXmlModified)
            {
                // Every tuple in a group carries the same document instance, because each part is
                // loaded only once during the walk.
                var xmlDoc = partGroup.First().Xml;
                XmlHelpers.Save(partGroup.Key, xmlDoc);
            }
        }
    }

    private static IEnumerable<XComment> EnumerateComments(PresentationDocument doc)
    {
        return EnumerateCommentsWithPart(doc).Select(t => t.Comment);
    }

    private static IEnumerable<(OpenXmlPart Part, XDocument Xml, XComment Comment)> EnumerateCommentsWithPart(
        PresentationDocument doc)
    {
        foreach (var part in EnumerateReachableParts(doc))
        {
            if (!IsXmlContentType(part))
            {
                continue;
            }

            var xml = XmlHelpers.Load(part);
            // Parts for which loading yields no document are skipped, so they contribute no
            // comments.
            if (xml is null)
            {
                continue;
            }

            foreach (var comment in XmlHelpers.EnumerateXmlComments(xml))
            {
                yield return (part, xml, comment);
            }
        }
    }

    private static IEnumerable<OpenXmlPart> EnumerateReachableParts(PresentationDocument doc)
    {
        // The visited set makes a part reached through several relationships, or through a cycle,
        // come out only once.
        var visited = new HashSet<OpenXmlPart>();
        var queue = new Queue<OpenXmlPart>();

        foreach (var pair in doc.Parts.Select(p => p.OpenXmlPart))
        {
            if (visited.Add(pair))
            {
                queue.Enqueue(pair);
            }
        }

        while (queue.Count > 0)
        {
            var part = queue.Dequeue();

            yield return part;

            if (part is not OpenXmlPartContainer container)
            {
                continue;
            }

            foreach (var child in container.Parts.Select(p => p.OpenXmlPart))
            {
                if (visited.Add(child))
                {
                    queue.Enqueue(child);
                }
            }
        }
    }

    private static bool IsXmlContentType(OpenXmlPart part)
    {
        // A null content type counts as non-XML; for example
        // "application/vnd.openxmlformats-officedocument.presentationml.slide+xml" matches by its
        // "+xml" suffix.
        var contentType = part.ContentType ?? string.Empty;
        return contentType.Equals("application/xml", StringComparison.OrdinalIgnoreCase) 
               || contentType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase);
    }
}
