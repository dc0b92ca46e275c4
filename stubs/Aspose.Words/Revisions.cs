// Stand-in for Aspose.Words (package not served): with RevisionOptions.ShowRevisionMarks off, Aspose
// draws the document as if every tracked change were accepted; the stand-in accepts them in the copy it
// hands to LibreOffice.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    internal static class TrackedChanges
    {
        internal static byte[] AcceptAll(byte[] docx)
        {
            var stream = new MemoryStream();
            stream.Write(docx);
            stream.Position = 0;
            using (var doc = WordprocessingDocument.Open(stream, true))
            {
                var main = doc.MainDocumentPart!;
                var roots = new List<OpenXmlPartRootElement?> { main.Document, main.FootnotesPart?.Footnotes, main.EndnotesPart?.Endnotes };
                roots.AddRange(main.HeaderParts.Select(p => (OpenXmlPartRootElement?)p.Header));
                roots.AddRange(main.FooterParts.Select(p => (OpenXmlPartRootElement?)p.Footer));
                foreach (var root in roots.Where(r => r != null))
                {
                    Accept(root!);
                    root!.Save();
                }
            }

            return stream.ToArray();
        }

        private static void Accept(OpenXmlElement root)
        {
            // Deleted content and moved-away content go; deleted table rows go with their row.
            foreach (var e in root.Descendants().Where(e => e is W.DeletedRun or W.MoveFromRun).ToList()) e.Remove();
            foreach (var row in root.Descendants<W.TableRow>().Where(r => r.TableRowProperties?.GetFirstChild<W.Deleted>() != null).ToList()) row.Remove();

            // Inserted and moved-here content stays, without its wrapper.
            foreach (var wrapper in root.Descendants().Where(e => e is W.InsertedRun or W.MoveToRun).ToList())
            {
                foreach (var child in wrapper.ChildElements.ToList())
                {
                    child.Remove();
                    wrapper.InsertBeforeSelf(child);
                }

                wrapper.Remove();
            }

            // Marks and records of former formatting go.
            foreach (var e in root.Descendants().Where(e => e is W.RunPropertiesChange or W.ParagraphPropertiesChange
                         or W.SectionPropertiesChange or W.TablePropertiesChange or W.TableRowPropertiesChange
                         or W.TableCellPropertiesChange or W.NumberingChange or W.MoveFromRangeStart or W.MoveFromRangeEnd
                         or W.MoveToRangeStart or W.MoveToRangeEnd
                         || (e is W.Inserted or W.Deleted && e.Parent is W.ParagraphMarkRunProperties or W.RunProperties or W.TableRowProperties)).ToList())
            {
                e.Remove();
            }
        }
    }
}
