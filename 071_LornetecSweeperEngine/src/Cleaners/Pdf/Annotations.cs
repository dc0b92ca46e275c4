/*
 * Scan reports each review annotation on every page; Clean asks the policy about each one, records
 * the decision, and takes rejected annotations off the page along with their popups. Clean works
 * in two passes per page: the first collects the indexes to drop and the object ids of the popups
 * those annotations own, and the second removes them from /Annots. IsReviewAnnotation and ToEntry
 * are shared, so scanning and cleaning see and report the same entries.
 */
using System.Collections.Generic;
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    /// <summary>
    /// Review annotations on the pages (notes, highlights, stamps, drawings ...), reported with their
    /// author (/T) and modification date (/M). Links, form widgets and popups are not annotations in
    /// this sense: links and widgets are content, and a popup belongs to the annotation that owns it
    /// and goes with it.
    /// </summary>
    internal class Annotations : IStep
    {
        private static readonly HashSet<string> NotReviewAnnotations = new() { "/Link", "/Widget", "/Popup" };

        public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
        {
            foreach (var page in doc.EnumeratePages())
            {
                // A page without an /Annots array has nothing to report or clean.
                if (page.Annots is not { } annots)
                {
                    continue;
                }

                foreach (var item in annots.Items)
                {
                    if (item is QPdfDict annot && IsReviewAnnotation(annot))
                    {
                        report.Add(ToEntry(annot));
                    }
                }
            }
        }

        public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
        {
            foreach (var page in doc.EnumeratePages())
            {
                if (page.Annots is not { } annots)
                {
                    continue;
                }

                var items = annots.Items;
                // Indexes into items, chosen before any removal so every decision sees the array
                // unchanged.
                var removed = new HashSet<int>();
                // A popup is its own entry in the same /Annots array, so it is matched by object
                // id; only an indirect popup has an id to match.
                var removedPopups = new HashSet<QPdfObjectId>();
                for (var i = 0; i < items.Count; i++)
                {
                    if (items[i] is not QPdfDict annot || !IsReviewAnnotation(annot))
                    {
                        continue;
                    }

                    var entry = ToEntry(annot);
                    var action = config.Policy.GetAction(report.Path, entry);
                    report.Add(entry, action);
                    // Every action other than Preserve, a string replacement included, removes the
                    // whole annotation.
                    if (action is not CleaningAction.Preserve)
                    {
                        removed.Add(i);
                        if (annot.GetValueOrDefault<QPdfDict>("/Popup") is { } popup && popup.IsIndirect())
                        {
                            removedPopups.Add(popup.GetId());
                        }
                    }
                }

                if (removed.Count == 0)
                {
                    continue;
                }

                // Walked backwards so the indexes still to visit do not shift.
                for (var i = items.Count - 1; i >= 0; i--)
                {
                    // For example, with a note at 0, its popup at 1 and a link at 2, removing the
                    // note drops entries 1 and 0 and keeps the link.
                    if (removed.Contains(i) || (items[i].IsIndirect() && removedPopups.Contains(items[i].GetId())))
                    {
                        annots.RemoveAt(i);
                    }
                }

                // An emptied array is dropped from the page rather than left behind.
                if (annots.Length == 0)
                {
                    page.RemoveAnnotsArray();
                }
            }
        }

        private static bool IsReviewAnnotation(QPdfDict annot)
        {
            // An annotation with no /Subtype name counts as a review annotation.
            return annot.GetValueOrDefault<QPdfName>(Keys.Subtype) is not { } subtype
                || !NotReviewAnnotations.Contains(subtype.Value);
        }

        private static MetadataEntry ToEntry(QPdfDict annot)
        {
            // A missing author or date is reported as an empty string.
            var author = annot.GetValueOrDefault<QPdfString>("/T")?.Value ?? "";
            var date = annot.GetValueOrDefault<QPdfString>("/M")?.Value ?? "";
            return new MetadataEntry.Annotation(author, date);
        }
    }
}
