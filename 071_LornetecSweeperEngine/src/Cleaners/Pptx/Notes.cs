/*
 * Reads each slide's speaker notes and either reports their text or removes them. Scan and Clean
 * share one lazy walk that yields the slide, its notes part and the non-blank text runs. Only
 * slides whose notes have such text are yielded.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    internal sealed class Notes : IStep
    {
        public void Scan(PresentationDocument doc, FileScanBuilder report)
        {
            foreach (var text in EnumerateTextBodies(doc))
                report.Add(new MetadataEntry.Notes(text));
        }

        public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
        {
            // One action is looked up per file and applied to every slide's notes.
            var action = policy.GetAction(report.Path, MetadataKind.Notes);

            foreach (var (slide, notes, texts) in EnumerateTextBodiesWithNotes(doc))
            {
                foreach (var text in texts)
                    report.Add(new MetadataEntry.Notes(text), action);

                // Both actions delete the whole notes part rather than editing its text. Other
                // actions only report.
                if (action is CleaningAction.Remove or CleaningAction.StringReplace)
                {
                    slide.DeletePart(notes);
                }
            }
        }

        private static IEnumerable<string> EnumerateTextBodies(PresentationDocument doc)
            => EnumerateTextBodiesWithNotes(doc).SelectMany(p => p.Texts);

        private static IEnumerable<(SlidePart Slide, NotesSlidePart Notes, List<string> Texts)>
            EnumerateTextBodiesWithNotes(PresentationDocument doc)
        {
            foreach (var slide in doc.PresentationPart?.SlideParts ?? Enumerable.Empty<SlidePart>())
            {
                var notes = slide.NotesSlidePart;
                var xDocument = XmlHelpers.Load(notes);
                // Slides with no notes part, or whose notes don't load to a root element, yield
                // nothing.
                if (xDocument?.Root is null || notes is null)
                    continue;

                // Matches any element named t in any namespace. For example, runs "Intro" and " "
                // give just ["Intro"].
                var texts = xDocument.Root.Descendants()
                    .Where(e => e.Name.LocalName == "t")
                    .Select(e => e.Value)
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .ToList();

                // Notes with only blank text are never yielded, so Clean leaves them in place.
                if (texts.Count == 0)
                    continue;

                yield return (slide, notes, texts);
            }
        }
    }
}
