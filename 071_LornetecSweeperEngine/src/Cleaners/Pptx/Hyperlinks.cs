/*
 * Finds every hlinkClick and hlinkHover element in the presentation's slides and reports each one
 * as a hyperlink metadata entry. When cleaning, it removes the entries the policy marks Remove or
 * StringReplace. Scan and Clean share one lazy enumeration, which loads each slide's XML and
 * resolves each link's target from the slide's hyperlink relationships, falling back to the
 * element's action attribute. It also labels each link with the text of the run around it. Removal
 * deletes the relationship, detaches the element and writes the slide XML back to its part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Xml;
using static Lornetec.Sweeper.Engine.Cleaners.XmlHelpers;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    internal sealed class Hyperlinks : IStep
    {
        private static readonly XName RelationshipIdName =
            XName.Get("id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

        public void Scan(PresentationDocument doc, FileScanBuilder report)
        {
            foreach (var info in EnumerateHyperlinks(doc))
                report.Add(new MetadataEntry.Hyperlink(info.Label));
        }

        public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
        {
            // The list is built before any removal because the enumeration walks Descendants of
            // the live XML tree, which removing elements mid-iteration would disturb.
            var hyperlinks = EnumerateHyperlinks(doc).ToList();
            foreach (var info in hyperlinks)
            {
                var entry = new MetadataEntry.Hyperlink(info.Label);
                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve:
                        break;
                    case CleaningAction.Remove:
                    // Hyperlinks have no text to substitute, so StringReplace is treated the same
                    // as removal.
                    case CleaningAction.StringReplace:
                        RemoveHyperlink(info.Part, info.Element, info.RelationshipId, info.Xml);
                        break;
                    default:
                        throw new InvalidOperationException("Unexpected action for hyperlinks: " + action.GetType().Name);
                }
                report.Add(entry, action);
            }
        }

        private static IEnumerable<HyperlinkInfo> EnumerateHyperlinks(PresentationDocument doc)
        {
            foreach (var slidePart in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
            {
                // Every link on this slide shares this one XDocument, so each save also keeps the
                // removals already made on the same slide.
                var xml = XmlHelpers.Load(slidePart);
                if (xml?.Root == null)
                    continue;

                var relationships = slidePart.HyperlinkRelationships.ToDictionary(rel => rel.Id, rel => RelationshipTarget.Describe(rel.Uri));
                foreach (var element in xml.Root.Descendants().Where(IsHyperlinkElement))
                {
                    var relationshipId = element.Attribute(RelationshipIdName)?.Value;
                    // An r:id found among the hyperlink relationships yields that relationship's
                    // described URI. A missing or unmatched id falls back to the action attribute,
                    // or to null if that is absent too.
                    var target = relationshipId != null && relationships.TryGetValue(relationshipId, out var resolved)
                        ? resolved
                        : element.Attribute("action")?.Value;
                    var label = DescribeHyperlinkElement(element, target);
                    yield return new HyperlinkInfo(slidePart, xml, element, relationshipId, label);
                }
            }
        }

        private static bool IsHyperlinkElement(XElement e)
        {
            var name = e.Name.LocalName;
            return name == "hlinkClick" || name == "hlinkHover";
        }

        private static string DescribeHyperlinkElement(XElement element, string target)
        {
            // A link on a shape rather than inside a text run has no r ancestor, so text is null.
            var text = element.Ancestors().FirstOrDefault(e => e.Name.LocalName == "r")
                ?.Descendants().Where(e => e.Name.LocalName == "t").Select(e => e.Value).StringConcat();
            if (string.IsNullOrWhiteSpace(target))
                return string.IsNullOrWhiteSpace(text) ? "Hyperlink" : text;
            // For example, text "Docs" with target "x" gives "Docs -> x". With no text, the label
            // is just the target.
            return string.IsNullOrWhiteSpace(text) ? (target ?? "Hyperlink") : text + " -> " + target;
        }

        private static void RemoveHyperlink(SlidePart part, XElement element, string relationshipId, XDocument xml)
        {
            XmlHelpers.TryDeleteReferenceRelationship(part, relationshipId);
            // The element is detached in memory only. The following save is what persists the
            // change to the slide part.
            element.Remove();
            XmlHelpers.Save(part, xml);
        }

        private sealed record HyperlinkInfo(SlidePart Part, XDocument Xml, XElement Element, string RelationshipId, string Label);
    }
}
