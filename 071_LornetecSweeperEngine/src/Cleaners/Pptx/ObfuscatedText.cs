/*
 * Finds text runs in presentation slides whose explicit RGB color equals the RGB fill of their
 * shape, or of the slide background when the shape has none, so the text blends into what is
 * behind it. Scan only reports each such text value. Clean asks the policy for an action per
 * value, then blanks or replaces the text element, and writes a slide back only when something
 * changed. Both paths share FindInSlide, which matches slide XML elements by local name, so any
 * namespace prefix matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx;

internal sealed class ObfuscatedText : IStep
{
    public void Scan(PresentationDocument doc, FileScanBuilder report)
    {
        foreach (TextInfo textInfo in FindInDocument(doc))
        {
            report.Add(new MetadataEntry.ObfuscatedText(textInfo.Value));
        }
    }

    public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
    {
        // Each slide is loaded, edited and saved on its own; a missing presentation part yields no
        // slides rather than an error.
        foreach (SlidePart slidePart in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
        {
            XDocument? xDocument = XmlHelpers.Load(slidePart);
            if (xDocument?.Root is null)
                continue;

            List<TextInfo> list = FindInSlide(xDocument.Root).ToList();
            if (list.Count == 0)
                continue;

            bool modified = false;
            foreach (TextInfo item in list)
            {
                var entry = new MetadataEntry.ObfuscatedText(item.Value);
                CleaningAction action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        break;
                    case CleaningAction.Remove:
                        // Remove empties the text element but keeps it, so the run and its
                        // formatting stay in place.
                        item.Element.Value = string.Empty;
                        modified = true;
                        break;
                    case CleaningAction.StringReplace stringReplace:
                        item.Element.Value = stringReplace.Value;
                        modified = true;
                        break;
                    default:
                        // Any action kind other than these three aborts the whole clean with an
                        // exception.
                        throw new InvalidOperationException("Unexpected clean action: " + action.GetType().Name);
                }

                // Preserved entries are reported too, together with the action taken.
                report.Add(entry, action);
            }

            if (modified)
            {
                XmlHelpers.Save(slidePart, xDocument);
            }
        }
    }

    /// <summary>
    /// Lazy: each slide is loaded only when enumeration reaches it.
    /// </summary>
    private static IEnumerable<TextInfo> FindInDocument(PresentationDocument doc)
    {
        foreach (SlidePart slidePart in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
        {
            XDocument? xDocument = XmlHelpers.Load(slidePart);
            if (xDocument?.Root is not null)
            {
                foreach (TextInfo item in FindInSlide(xDocument.Root))
                {
                    yield return item;
                }
            }
        }
    }

    private static IEnumerable<TextInfo> FindInSlide(XElement slideRoot)
    {
        string? text = GetBackgroundColor(slideRoot);
        foreach (XElement item in slideRoot.Descendants().Where((XElement e) => e.Name.LocalName == "sp"))
        {
            // The shape's own fill wins over the background. For example, with shape fill FFFFFF
            // and background 000000, runs are compared against FFFFFF. If neither gives a color,
            // the shape is skipped.
            string? text2 = GetShapeColor(item) ?? text;
            if (string.IsNullOrWhiteSpace(text2))
                continue;

            foreach (XElement item2 in item.Descendants().Where((XElement e) => e.Name.LocalName == "r"))
            {
                // Only the run's own rPr is checked, so runs that inherit their color are never
                // matched.
                if (!ColorsMatch(GetSolidColor(item2.Elements().FirstOrDefault((XElement e) => e.Name.LocalName == "rPr")), text2))
                    continue;

                foreach (XElement item3 in item2.Elements().Where((XElement e) => e.Name.LocalName == "t"))
                {
                    if (!string.IsNullOrWhiteSpace(item3.Value))
                    {
                        yield return new TextInfo(item3, item3.Value);
                    }
                }
            }
        }
    }

    private static string? GetBackgroundColor(XElement slideRoot)
    {
        return GetSolidColor(slideRoot.Descendants().FirstOrDefault((XElement e) => e.Name.LocalName == "bgPr"));
    }

    private static string? GetShapeColor(XElement shape)
    {
        return GetSolidColor(shape.Elements().FirstOrDefault((XElement e) => e.Name.LocalName == "spPr"));
    }

    private static string? GetSolidColor(XElement? element)
    {
        // Only the first srgbClr below the element counts; a fill given only as a scheme color
        // yields null.
        return element?.Descendants().FirstOrDefault((XElement e) => e.Name.LocalName == "srgbClr")?.Attribute("val")?.Value;
    }

    private static bool ColorsMatch(string? textColor, string backgroundColor)
    {
        // The comparison ignores case, so "ffffff" matches "FFFFFF".
        return !string.IsNullOrWhiteSpace(textColor) && !string.IsNullOrWhiteSpace(backgroundColor) && string.Equals(textColor, backgroundColor, StringComparison.OrdinalIgnoreCase);
    }

    private sealed record TextInfo(XElement Element, string Value);
}
