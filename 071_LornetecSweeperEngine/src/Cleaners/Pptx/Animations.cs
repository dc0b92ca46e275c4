/*
 * Finds slides that carry a timing element, which is treated as marking animations, and reports or
 * removes them. Each animated slide gives one entry, keyed by its part URI.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class Animations : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var slidePart in GetSlides(doc))
        {
            if (HasAnimations(slidePart))
            {
                report.Add(new MetadataEntry.Animation(GetPath(slidePart)));
            }
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        foreach (var slidePart in GetSlides(doc))
        {
            if (!HasAnimations(slidePart))
            {
                continue;
            }

            var entry = new MetadataEntry.Animation(GetPath(slidePart));

            var cleaningAction = policy.GetAction(report.Path, entry);
            switch (cleaningAction)
            {
                case CleaningAction.Preserve:
                    break;
                // A string replacement makes no sense for animations, so it is handled like
                // Remove: the whole timing element is dropped and the slide is saved at once.
                case CleaningAction.Remove or CleaningAction.StringReplace:
                    slidePart.Slide?.Timing?.Remove();
                    slidePart.Slide?.Save();
                    break;
                default:
                    throw new InvalidOperationException("Unexpected action for animations: " + cleaningAction.GetType().Name);
            }

            // Added for every animated slide, whether it was preserved or removed.
            report.Add(entry, cleaningAction);
        }
    }

    private static IEnumerable<SlidePart> GetSlides(PresentationDocument doc)
    {
        return doc.PresentationPart?.SlideParts ?? [];
    }

    private static bool HasAnimations(SlidePart slide)
    {
        // A Slide that is null counts as having no animations.
        return slide.Slide?.Timing != null;
    }

    private static string? GetPath(SlidePart slide)
    {
        return slide.Uri?.ToString();
    }
}
