/*
 * Finds ink parts in a presentation package, reports each one when scanning, and when cleaning
 * asks the policy whether to keep or delete it. Both Scan and Clean use the same depth-first walk
 * over part relationships, which yields each part together with the container that holds its
 * relationship.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class InkAnnotations : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        // A part referenced from two containers is yielded twice, so it produces two report
        // entries.
        foreach (var (_, idpart) in Descendants(doc))
        {
            if (IsInk(idpart.OpenXmlPart))
            {
                report.Add(new MetadataEntry.InkAnnotation("Ink annotation present"));
            }
        }
    }
    
    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // ToList to avoid modifying the relationship collection while iterating
        foreach (var (closest, idpart) in Descendants(doc).ToList())
        {
            if (IsInk(idpart.OpenXmlPart))
            {
                var entry = new MetadataEntry.InkAnnotation("Ink annotation present");

                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        report.Add(entry, action);
                        break;
                    // StringReplace is handled the same as Remove, because a binary ink part has
                    // no text to replace.
                    case CleaningAction.Remove or CleaningAction.StringReplace:
                        // The deletion goes through the parent that owns this relationship id,
                        // which is why the walk carries that parent along.
                        closest.DeletePart(idpart.RelationshipId);
                        report.Add(entry, action);
                        break;
                    default:
                        // Any other action aborts the clean instead of silently keeping the part.
                        throw new System.InvalidOperationException($"Unexpected clean action: {action.GetType().Name}");
                }
            }
        }
    }
    
    static bool IsInk(OpenXmlPart part)
    {
        // Any content type containing "ink" in any letter case counts as a match.
        return part.ContentType.Contains("ink", System.StringComparison.OrdinalIgnoreCase);
    }

    private static IEnumerable<(OpenXmlPartContainer, IdPartPair)> Descendants(OpenXmlPartContainer container)
    {
        var visited = new HashSet<System.Uri>();
        
        foreach (var item in Descend(container, visited))
            yield return item;

        IEnumerable<(OpenXmlPartContainer, IdPartPair)> Descend(OpenXmlPartContainer container, HashSet<System.Uri> visited)
        {
            foreach (var idpart in container.Parts)
            {
                // The pair is yielded before the visited check, so every reference is reported
                // even when the part was already seen.
                yield return (container, idpart); // Parent, where part can be deleted from

                var part = idpart.OpenXmlPart;
                // Add returns false for a URI that is already known, so each part's children are
                // walked only once.
                if (!visited.Add(part.Uri)) // Skip cycles
                    continue;

                foreach (var (parent, descendant) in Descend(part, visited))
                    yield return (parent, descendant);
            }
        }
    }
}
