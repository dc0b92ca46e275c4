using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    /// <summary>
    /// The document outline (bookmarks). An outline with at least one item is reported once; removing
    /// it drops the whole /Outlines tree from the catalog.
    /// </summary>
    internal class Bookmarks : IStep
    {
        public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
        {
            if (HasOutline(doc))
            {
                report.Add(new MetadataEntry.Bookmarks());
            }
        }

        public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
        {
            if (!HasOutline(doc))
            {
                return;
            }

            var entry = new MetadataEntry.Bookmarks();
            var action = config.Policy.GetAction(report.Path, entry);
            report.Add(entry, action);
            if (action is not CleaningAction.Preserve)
            {
                doc.Root.RemoveKey(Keys.Outlines);
            }
        }

        private static bool HasOutline(QPdfDoc doc)
        {
            return doc.Root.GetValueOrDefault<QPdfDict>(Keys.Outlines) is { } outlines && outlines.HasKey(Keys.First);
        }
    }
}
