using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

// ReSharper disable IdentifierTypo

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Finds (and possibly removes) ink annotations.
///
/// In detail: Inspects all drawings within the document and scans their graphic payload for ink annotation
/// references. If a reference to "http://schemas.microsoft.com/office/word/2010/wordprocessingInk" is present
/// within a graphic data element, the drawing is flagged as an ink annotation. The OOXML part that is
/// referenced within the contentPart pointing to, is marked for cleaning.
/// </summary>
internal sealed class InkAnnotations : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        var inkAnnotations = FindInkAnnotatedDrawings(doc);

        foreach (var annotation in inkAnnotations)
        {
            // One report entry per ink drawing, so a drawing with several content parts still
            // counts once.
            var entry = new MetadataEntry.InkAnnotation("Ink annotation present");

            report.Add(entry);
        }
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        // Track content parts staged for deletion
        var removed = new Dictionary<DocxPart, HashSet<string>>();
        var inkAnnotations = FindInkAnnotations(doc);

        foreach (var annotation in inkAnnotations)
        {
            var entry = new MetadataEntry.InkAnnotation("Ink annotation present");
            var action = policy.GetAction(report.Path, entry);

            switch (action)
            {
                case CleaningAction.Preserve:
                    report.Add(entry, action);
                    break;

                case CleaningAction.Remove:
                case CleaningAction.StringReplace:
                    CleanInkAnnotation(annotation.Drawing);
                    report.Add(entry, action);

                    // Each owning part gets one ordinal set, so the same r:id referenced by
                    // several drawings is deleted once.
                    if (!removed.TryGetValue(annotation.Part, out var relationshipIds))
                        removed[annotation.Part] = relationshipIds = new(StringComparer.Ordinal);

                    foreach (var relationshipId in annotation.RelationshipIds)
                    {
                        relationshipIds.Add(relationshipId);
                    }

                    break;

                default:
                    // Any policy action other than preserve, remove or string replace stops the
                    // clean rather than leaving ink partly handled.
                    throw new InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
            }
        }

        // Runs after every drawing is handled, so no part is deleted while another drawing still
        // being processed points at it.
        CleanContentPartRelationships();

        return;

        void CleanInkAnnotation(XElement drawing)
        {
            // The whole mc:AlternateContent wrapper is removed when present, so its fallback
            // choice goes too and no half-empty alternate remains.
            var contentPartParent = drawing
                .Ancestors(XNames.MC.AlternateContent)
                .FirstOrDefault() ?? drawing;

            contentPartParent.Remove();
        }

        void CleanContentPartRelationships()
        {
            foreach (var (part, relationshipIds) in removed)
            {
                foreach (var relId in relationshipIds)
                {
                    part.DeletePart(relId);
                }
            }
        }
    }

    private static IEnumerable<XElement> FindInkAnnotatedDrawings(DocxDocument doc)
    {
        return FindInkAnnotations(doc).Select(h => h.Drawing);
    }

    private static IEnumerable<InkHit> FindInkAnnotations(DocxDocument doc)
    {
        foreach (var part in doc.ContentParts)
        {
            var root = part.XRoot;

            // There aren't any ink annotations in this part
            if (root is null)
                continue;

            // The drawings are copied to a list first because cleaning removes elements from this
            // tree while the lazy sequence is still being read.
            foreach (var drawing in root.Descendants(XNames.W.drawing).ToList())
            {
                var relationshipIds = FindRelationshipIdsForInkAnnotations(drawing).ToList();

                // Drawings whose graphic data carries no ink reference, or ink without a
                // contentPart id, are not hits.
                if (relationshipIds.Count == 0)
                    continue;

                yield return new InkHit(part, drawing, relationshipIds);
            }
        }
    }

    private static IEnumerable<string> FindRelationshipIdsForInkAnnotations(XElement drawing)
    {
        // Only graphic data whose uri matches exactly counts; the r:id comes from its
        // w14:contentPart child.
        return drawing.Descendants(XNames.A.graphicData)
            .Where(data => data.AttributeValue("uri") == "http://schemas.microsoft.com/office/word/2010/wordprocessingInk")
            .Select(data => data.Element(XNames.W14.contentPart)?.AttributeValue(XNames.R.id))
            .WhereNotNull(); // Just in case an ink annotation is included without an ink part
    }

    /// <summary>
    /// Represents a discovered ink annotation within a content part
    /// </summary>
    /// <param name="Part">The OOXML part the drawing lives within</param>
    /// <param name="Drawing">The drawing that includes a reference to an ink annotation</param>
    /// <param name="RelationshipIds">Relationship ids referencing the ink content (r:id)</param>
    private sealed record InkHit(DocxPart Part, XElement Drawing, IReadOnlyCollection<string> RelationshipIds);
}
