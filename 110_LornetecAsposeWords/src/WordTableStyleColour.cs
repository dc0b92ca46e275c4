/*
 * Opens the file at the given path as a zip package, parses its word/styles.xml, and picks out
 * table styles that set run properties and conditional table formatting somewhere along their
 * basedOn chain but never set a font colour. Each such style becomes a set holding its styleId
 * plus its comma-separated names. Apply then looks up each set among the Aspose document's table
 * styles by name or alias, and sets the Font.Color of the first match to Color.Empty. It returns
 * the names of the styles it changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Lornetec.Aspose.Words
{
    public static class WordTableStyleColour
    {
        public static IReadOnlyList<string> Apply(global::Aspose.Words.Document doc, string path)
        {
            try
            {
                var applied = new List<string>();

                foreach (var styleSet in AutomaticColourTableStyles(path))
                {
                    // Only the first matching table style per set is changed. The match uses
                    // ordinal comparison, so a name or alias must match in exact case.
                    var style = doc.Styles.FirstOrDefault(s =>
                        s.Type == global::Aspose.Words.StyleType.Table &&
                        (styleSet.Contains(s.Name) || s.Aliases.Any(styleSet.Contains)));

                    if (style != null)
                    {
                        style.Font.Color = System.Drawing.Color.Empty;
                        applied.Add(style.Name);
                    }
                }

                return applied;
            }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                return Array.Empty<string>();
            }
        }

        internal static IReadOnlyList<HashSet<string>> AutomaticColourTableStyles(string path)
        {
            using ZipArchive archive = ZipFile.OpenRead(path);
            ZipArchiveEntry? styles = archive.GetEntry("word/styles.xml");
            if (styles == null)
            {
                return Array.Empty<HashSet<string>>();
            }

            using Stream stream = styles.Open();
            XDocument xml = XDocument.Load(stream);
            // Grouping keeps only the first element of each duplicate styleId, so ToDictionary
            // cannot throw on repeated ids.
            var byId = xml.Root!
                .Elements(WordName("style"))
                .Where(s => (string?)s.Attribute(WordName("type")) == "table" &&
                            s.Attribute(WordName("styleId")) != null)
                .GroupBy(s => (string)s.Attribute(WordName("styleId"))!, StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

            var tables = new List<HashSet<string>>();
            foreach ((string id, XElement style) in byId)
            {
                List<XElement> chain = Chain(id, byId);
                // A colour set anywhere in the chain, including on an ancestor, excludes the
                // style.
                if (!chain.Any(s => s.Element(WordName("rPr"))?.Element(WordName("color")) != null))
                {
                    // The rPr test and the tblStylePr test may be met by different styles in the
                    // chain.
                    if (chain.Any(s => s.Element(WordName("rPr"))?.HasElements == true &&
                                       s.Elements(WordName("tblStylePr")).Any()))
                    {
                        var set = new HashSet<string>(StringComparer.Ordinal) { id };
                        // For example, a name val of "Grid Table 1, Custom" adds "Grid Table 1"
                        // and "Custom" next to the id. A missing name leaves only the id.
                        foreach (string role in style.Element(WordName("name"))?.Attribute(WordName("val"))?.Value?
                                     .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ??
                                 Array.Empty<string>())
                        {
                            set.Add(role);
                        }
                        tables.Add(set);
                    }
                }
            }

            return tables;
        }

        internal static XName WordName(string local) =>
            XName.Get(local, "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

        private static List<XElement> Chain(string id, Dictionary<string, XElement> styles)
        {
            var result = new List<XElement>();
            var seen = new HashSet<string>(StringComparer.Ordinal);

            string? current = id;
            // The chain stops on a cycle, since seen.Add fails for a revisited id, or at a basedOn
            // id that is not a table style in the dictionary. The starting style is always first.
            while (current != null && seen.Add(current) &&
                   styles.TryGetValue(current, out XElement? e))
            {
                result.Add(e);
                current = (string?)e.Element(WordName("basedOn"))?.Attribute(WordName("val"));
            }

            return result;
        }
    }
}
