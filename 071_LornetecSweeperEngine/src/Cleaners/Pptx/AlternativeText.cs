/*
 * Reports and clears the title and description alternative text on shapes in every slide of a
 * presentation. GetElements gathers the non-visual drawing properties from both the presentation
 * and the drawing namespaces. Scan reports each non-empty title or description, keyed by shape
 * name. Clean asks the policy what to do with each value through CleanAttribute, then saves each
 * slide part that changed. The Get and Set helpers hide which of the two property types an element
 * is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Drawing = DocumentFormat.OpenXml.Drawing;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class AlternativeText : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (var element in GetElements(doc))
        {
            ScanElement(element, report);
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // A set, so a slide with several changed shapes is saved once rather than once per change.
        var partsToSave = new HashSet<OpenXmlPartRootElement>();

        // ToList takes a snapshot of the elements before any attribute is changed, so the lazy
        // query is not read while the tree is being edited.
        foreach (var element in GetElements(doc).ToList())
        {
            if (CleanElement(policy, element, report))
            {
                // Only elements under a part root, such as the Slide, can be saved; changes
                // outside one are never written back.
                var root = element.Ancestors<OpenXmlPartRootElement>().FirstOrDefault();
                if (root != null)
                {
                    partsToSave.Add(root);
                }
            }
        }

        foreach (var part in partsToSave)
        {
            part.Save();
        }
    }

    /// <summary>
    /// Presentation-namespace properties come first and drawing-namespace ones after, so a slide's
    /// elements are not in document order. Slide parts whose Slide is null are skipped.
    /// </summary>
    private static IEnumerable<OpenXmlElement> GetElements(PresentationDocument doc)
    {
        var slides = doc.PresentationPart?.SlideParts
            .Select(slide => slide.Slide)
            .Where(slide => slide != null)
            .ToList() ?? [];

        return slides.SelectMany(slide => slide.Descendants<NonVisualDrawingProperties>().Cast<OpenXmlElement>())
            .Concat(slides.SelectMany(slide => slide.Descendants<Drawing.NonVisualDrawingProperties>().Cast<OpenXmlElement>()));
    }

    private static void ScanElement(OpenXmlElement element, FileScanBuilder report)
    {
        // A shape without a Name still gets reported; its keys become ":title" and ":description".
        var name = GetName(element) ?? string.Empty;
        var title = GetTitle(element);
        var description = GetDescription(element);

        if (!string.IsNullOrEmpty(title))
        {
            report.Add(new MetadataEntry.AlternativeText($"{name}:title", title));
        }

        if (!string.IsNullOrEmpty(description))
        {
            report.Add(new MetadataEntry.AlternativeText($"{name}:description", description));
        }
    }

    private static bool CleanElement(IPolicy policy, OpenXmlElement element, FileCleaningBuilder report)
    {
        var result = false;

        var name = GetName(element) ?? string.Empty;

        // The |= operator, unlike ||, keeps the description from being skipped once the title has
        // changed. A shape named "Picture 3" with title "Logo" gives the entry "Picture 3:title".
        result |= CleanAttribute(policy, report, $"{name}:title", GetTitle(element),
            value => SetTitle(element, value));
        result |= CleanAttribute(policy, report, $"{name}:description", GetDescription(element),
            value => SetDescription(element, value));

        return result;
    }

    private static string? GetName(OpenXmlElement element) => element switch
    {
        NonVisualDrawingProperties p => p.Name?.Value,
        Drawing.NonVisualDrawingProperties a => a.Name?.Value,
        _ => null,
    };

    private static string? GetTitle(OpenXmlElement element) => element switch
    {
        NonVisualDrawingProperties p => p.Title?.Value,
        Drawing.NonVisualDrawingProperties a => a.Title?.Value,
        _ => null,
    };

    private static string? GetDescription(OpenXmlElement element) => element switch
    {
        NonVisualDrawingProperties p => p.Description?.Value,
        Drawing.NonVisualDrawingProperties a => a.Description?.Value,
        _ => null,
    };

    /// <summary>
    /// Elements of any other type fall through the switch unchanged, matching the getters, which
    /// return null for them.
    /// </summary>
    private static void SetTitle(OpenXmlElement element, string? value)
    {
        switch (element)
        {
            case NonVisualDrawingProperties p:
                p.Title = value;
                break;
            case Drawing.NonVisualDrawingProperties a:
                a.Title = value;
                break;
        }
    }

    private static void SetDescription(OpenXmlElement element, string? value)
    {
        switch (element)
        {
            case NonVisualDrawingProperties p:
                p.Description = value;
                break;
            case Drawing.NonVisualDrawingProperties a:
                a.Description = value;
                break;
        }
    }

    /// <summary>
    /// Returns true only when the element was modified, so that the caller knows to save its part.
    /// Null or empty values are skipped before the policy is asked.
    /// </summary>
    private static bool CleanAttribute(IPolicy policy, FileCleaningBuilder report, string entryName,
        string? currentValue, Action<string?> setter)
    {
        if (string.IsNullOrEmpty(currentValue))
        {
            return false;
        }

        var entry = new MetadataEntry.AlternativeText(entryName, currentValue);
        var cleaningAction = policy.GetAction(report.Path, entry);

        switch (cleaningAction)
        {
            // Preserved values are still reported, but no save is requested.
            case CleaningAction.Preserve:
                report.Add(entry, cleaningAction);
                return false;
            case CleaningAction.Remove:
                // Setting null removes the attribute rather than leaving it empty.
                setter(null);
                report.Add(entry, cleaningAction);
                return true;
            case CleaningAction.StringReplace stringReplace:
                setter(stringReplace.Value);
                report.Add(entry, cleaningAction);
                return true;
            default:
                throw new InvalidOperationException("Unexpected action for alternative text: " + cleaningAction.GetType().Name);
        }
    }
}
