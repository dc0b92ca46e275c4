/*
 * Finds slide shapes whose non-visual drawing properties have the hidden flag set to true, and
 * reports each one by its name. It checks both the presentation form and the DrawingML form of
 * those properties. Clean asks the policy about each match. On removal it deletes the whole shape
 * element, and it clears the hidden flag only when no shape tree or group ancestor is found.
 * Preserve leaves the element untouched, and any other action throws.
 */
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

/// <summary>
/// Cleaner that removes hidden shapes from slides.
/// </summary>
internal sealed class HiddenObjects : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var p in GetProperties(doc))
        {
            var name = GetObjectName(p);
            report.Add(new MetadataEntry.HiddenObject(name));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // If an earlier removal already took out a group that contains this element, the upward
        // walk stops at the detached group and returns false. Only the flag on the detached copy
        // is then cleared.
        foreach (var p in GetProperties(doc).ToList())
        {
            var metadata = new MetadataEntry.HiddenObject(GetObjectName(p));
            var action = policy.GetAction(report.Path, metadata);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;

                // A shape flag has no text to replace, so StringReplace is handled the same as
                // Remove.
                case CleaningAction.Remove or CleaningAction.StringReplace:
                    if (!RemoveWithAmbientGroup(p))
                        RemoveHiddenFlag(p);

                    break;

                default:
                    throw new InvalidOperationException(
                        "Unexpected action for hidden objects: " + action.GetType().Name);
            }

            report.Add(metadata, action);
        }
    }

    private static IEnumerable<OpenXmlElement> GetProperties(PresentationDocument doc)
    {
        var slides = (doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
            .Select(slide => slide.Slide)
            .Where(slide => slide is not null)
            .ToList();

        // Presentation-level matches come before DrawingML ones, so reports follow this order
        // rather than the order in the document.
        return [
            ..slides.SelectMany(slide => slide!.Descendants<NonVisualDrawingProperties>()
                .Where(props => props.Hidden?.Value ?? false)),
            ..slides.SelectMany(slide => slide!.Descendants<DocumentFormat.OpenXml.Drawing.NonVisualDrawingProperties>()
                .Where(props => props.Hidden?.Value ?? false)),
        ];
    }

    private static string? GetObjectName(OpenXmlElement element) =>
        element switch
        {
            NonVisualDrawingProperties p => p.Name?.Value,
            DocumentFormat.OpenXml.Drawing.NonVisualDrawingProperties p => p.Name?.Value,
            _ => null,
        };

    private static void RemoveHiddenFlag(OpenXmlElement element)
    {
        switch (element)
        {
            case NonVisualDrawingProperties p:
                p.Hidden = null;
                break;
            case DocumentFormat.OpenXml.Drawing.NonVisualDrawingProperties p:
                p.Hidden = null;
                break;
        }
    }

    /// <summary>
    /// Walks up from the properties element and removes the ancestor whose parent is a shape tree
    /// or group shape (skipping a group's own non-visual properties block), so the whole shape
    /// goes and nothing else in the tree is touched. Returns
    /// false if the root is reached without such a parent.
    /// </summary>
    private static bool RemoveWithAmbientGroup(OpenXmlElement element)
    {
        var current = element;
        while (current.Parent is not null)
        {
            var shape = current.Parent;

            // For a plain shape the walk goes cNvPr, then nvSpPr, then sp, whose parent is spTree,
            // so sp is removed. For a group's own cNvPr the nvGrpSpPr step is skipped and the
            // whole grpSp is removed.
            if (shape is ShapeTree or GroupShape && current is not NonVisualGroupShapeProperties)
            {
                current.Remove();
                return true;
            }

            current = shape;
        }

        return false;
    }
}
