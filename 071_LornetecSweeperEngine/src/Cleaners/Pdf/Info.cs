/*
 * Reads each key of a PDF document's Info dictionary and turns its serialized value into a typed
 * metadata entry. Scanning adds each entry to the report, while cleaning passes the dictionary,
 * key, entry and report to the configured policy. Both paths use the same key walk and conversion,
 * so cleaning considers exactly the entries a scan reports.
 */
using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal class Info : IStep
    {
        public void Scan(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileScanBuilder report)
        {
            if (doc.Info is { } info)
            {
                foreach (var key in info.GetKeys())
                {
                    // A null from ToEntry means an empty value or the /Trapped key, and such keys
                    // are left out of the report.
                    if (info.TryGetValue(key, out var value) && ToEntry(key, value.Serialize()) is { } entry)
                    {
                        report.Add(entry);
                    }
                }
            }
        }
        public void Clean(IDispatchingCleaner cleaner, Config config, QPdfDoc doc, FileCleaningBuilder report)
        {
            if (doc.Info is { } info)
            {
                foreach (var key in info.GetKeys())
                {
                    if (info.TryGetValue(key, out var value) && ToEntry(key, value.Serialize()) is { } entry)
                    {
                        config.Policy.Apply(info, key, entry, report);
                    }
                }
            }
        }

        private static MetadataEntry? ToEntry(string key, string value)
        {
            // An empty serialized value yields no entry, whatever the key.
            if (value.IsNullOrEmpty())
            {
                return null;
            }
            // /Trapped never yields an entry. Any unlisted key becomes a custom property without
            // its first character, so "/Company" gives "Company".
            return key switch
            {
                "/Trapped" => null,
                "/Title" => new MetadataEntry.Title(value),
                "/Author" => new MetadataEntry.Author(value),
                "/Subject" => new MetadataEntry.Subject(value),
                "/Keywords" => new MetadataEntry.Keywords(value),
                "/Creator" => new MetadataEntry.Creator(value),
                "/Producer" => new MetadataEntry.Producer(value),
                "/CreationDate" => new MetadataEntry.CreatedDate(value),
                "/ModDate" => new MetadataEntry.ModifiedDate(value),
                _ => new MetadataEntry.CustomProperty(key[1..], value),
            };
        }
    }
}
