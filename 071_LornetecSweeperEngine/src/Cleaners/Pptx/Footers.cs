/*
 * Finds footer placeholders (`ph` elements whose `type` is "ftr", ignoring case) in the slide,
 * slide master, notes master and handout master parts, reports their text on scan, and on clean
 * asks the policy what to do with each one. `Scan` and `Clean` share the lazy `Load` enumeration.
 * `Load` parses each part and yields one match per footer shape, carrying the text elements, their
 * joined text and the parsed tree. `Clean` edits those elements in place and writes the tree back
 * to its part.
 */
using System.Collections.Immutable;
using Lornetec.Xml;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    /*
     * We're handling the footers of PPTX documents.
     *
     * The footers use placeholders that are stored in different types of parts throughout the file.
     * 
     * Targetting all placeholders in all parts would be ideal, but it expensive to parse.
     * In practice, we find that footers are only used/stored in a handful of places.
     *
     * So we should consider only those sources and ignore the rest.
     *
     * - Slide parts and slide master parts
     * - The notes master part
     * - The handout master part
     */
    internal sealed class Footers : IStep
    {
        public void Scan(
            PresentationDocument doc,
            FileScanBuilder report
        )
        {
            foreach (var info in Each(doc))
            {
                report.Add(new MetadataEntry.Footer(info.Key, info.Value));
            }
        }

        public void Clean(
            IPolicy policy,
            PresentationDocument doc,
            FileCleaningBuilder report
        )
        {
            // Matches from one part share one parsed tree, so a part with two changed footers is
            // saved twice, and each save includes the earlier edit.
            foreach (var (part, root, match) in Load(doc))
            {
                var entry = new MetadataEntry.Footer(match.Key, match.Value);
                var action = policy.GetAction(report.Path, entry);
                switch (action)
                {
                    case CleaningAction.Preserve _:
                        break;
                    case CleaningAction.Remove _:
                    {
                        Clear(match.Elements);
                        break;
                    }
                    case CleaningAction.StringReplace replace:
                    {
                        Apply(match.Elements, replace.Value);
                        break;
                    }
                    // Any other action type throws and stops cleaning partway, after earlier parts
                    // may already have been saved.
                    default:
                        throw new InvalidOperationException(
                            "Unexpected action for footers: " + action.GetType().Name);
                }

                report.Add(entry, action);
                // Preserved footers leave the part untouched, so it is not rewritten.
                if (action is not CleaningAction.Preserve)
                {
                    XmlHelpers.Save(part, root);
                }
            }
        }

        /// <summary>
        /// Lists all of the footer placeholders in the document.
        /// </summary>
        private static IEnumerable<TextInfo> Each(PresentationDocument doc)
            => Load(doc).Select(a => a.match);

        /// <summary>
        /// Obtains the footer placeholders together with the parts and XML documents that hold them.
        /// </summary>
        private static IEnumerable<(OpenXmlPart part, XDocument root, TextInfo match)> Load(
            PresentationDocument doc
        )
        {
            foreach (var part in Parts(doc))
            {
              var root = XmlHelpers.Load(part);
              // Parts that fail to load or have no root element are skipped without an entry.
              if (root?.Root == null) continue;

              const string nodeName = "ftr";
              foreach (var match in Find(root.Root, nodeName, part.Uri.ToString()))
              {
                  yield return (part, root, match);
              }
            }
        }

        private static IEnumerable<OpenXmlPart> Parts(PresentationDocument doc)
        {
            // With no presentation part, every source is empty and nothing is yielded.
            foreach (var p in doc.PresentationPart?.SlideParts ?? [])
                yield return p;

            foreach (var p in doc.PresentationPart?.SlideMasterParts ?? [])
                yield return p;

            if (doc.PresentationPart?.NotesMasterPart != null)
                yield return doc.PresentationPart.NotesMasterPart;

            if (doc.PresentationPart?.HandoutMasterPart != null)
                yield return doc.PresentationPart.HandoutMasterPart;

        }

        private static IEnumerable<TextInfo> Find(
            XElement root,
            string placeholderType,
            string source
        )
        {
            var pType = placeholderType;

            // The list is built before anything is yielded, so the edits `Clean` makes during
            // enumeration cannot disturb this query.
            var placeholders = root
                .Descendants()
                .Where(e => e.Name.LocalName == "ph")
                .Where(e =>
                    string.Equals(
                        e.Attribute("type")?.Value, 
                        pType, 
                        StringComparison.OrdinalIgnoreCase)).ToList();
            foreach (var ph in placeholders)
            {
                // The nearest enclosing `sp` is taken; placeholders outside any `sp` are ignored.
                var sp = ph.Ancestors().FirstOrDefault(a => a.Name.LocalName == "sp");
                if (sp == null) continue;

                // Whitespace-only runs are dropped, so runs "Draft", " ", "v2" give "Draftv2", and
                // the " " run is never cleared or replaced.
                var textRuns = sp
                    .Descendants()
                    .Where(e => e.Name.LocalName == "t")
                    .Where(e => !string.IsNullOrWhiteSpace(e.Value))
                    .ToList();
                // Footer shapes with no visible text produce no entry, so they are neither
                // reported nor cleaned.
                if (textRuns.Count == 0) continue;

                var combined = string.Concat(textRuns.Select(e => e.Value));
                // The key is the part URI plus the type, for example "/ppt/slides/slide1.xml:ftr".
                // Two footer shapes in one part therefore share a key.
                var key = $"{source}:{placeholderType}";
                yield return new TextInfo(textRuns, key, combined);
            }
        }

        private static void Clear(IReadOnlyList<XElement> elements)
        {
            foreach (var e in elements)
            {
                // Only the text is emptied; the run elements stay in the document.
                e.Value = string.Empty;
            }
        }

        /// <summary>
        /// The replacement goes into the first run and the rest are emptied, so runs "Draft" and
        /// "v2" with replacement "X" become "X" and "".
        /// </summary>
        private static void Apply(IReadOnlyList<XElement> elements, string replacement)
        {
            if (elements.Count == 0) return;

            elements[0].Value = replacement;
            for (var i = 1; i < elements.Count; i++)
            {
                elements[i].Value = string.Empty;
            }
        }

        /// <summary>
        /// `Elements` are live nodes of the loaded tree, so changing their values changes what
        /// `Clean` saves.
        /// </summary>
        private sealed record TextInfo(IReadOnlyList<XElement> Elements, string Key, string Value);
    }
}
