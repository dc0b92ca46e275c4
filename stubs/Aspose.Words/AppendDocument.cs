// Stand-in for Aspose.Words (package not served): appending another document's sections, with the
// parts and links their content refers to copied into this document's package.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Words
{
    public enum ImportFormatMode
    {
        /// <summary>The appended content keeps its own direct formatting; this document's styles win on a name clash.</summary>
        UseDestinationStyles,
        KeepSourceFormatting,
        KeepDifferentStyles,
    }

    public partial class Document
    {
        private const string RelationshipsNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        /// <summary>
        /// importFormatMode is ignored, so every mode appends the same clones with the same
        /// relinking. Aspose.Words instead copies, keeps or renames styles according to the mode
        /// chosen.
        /// </summary>
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            var srcMain = srcDoc.Package.MainDocumentPart!;
            var main = this.Package.MainDocumentPart!;
            var ids = new Dictionary<string, string>();

            string Map(string id)
            {
                if (ids.TryGetValue(id, out var mapped)) return mapped;
                var part = srcMain.Parts.FirstOrDefault(p => p.RelationshipId == id).OpenXmlPart;
                if (part != null)
                {
                    mapped = main.GetIdOfPart(main.AddPart(part));
                }
                else if (srcMain.HyperlinkRelationships.FirstOrDefault(r => r.Id == id) is { } link)
                {
                    mapped = main.AddHyperlinkRelationship(link.Uri, link.IsExternal).Id;
                }
                else if (srcMain.ExternalRelationships.FirstOrDefault(r => r.Id == id) is { } external)
                {
                    mapped = main.AddExternalRelationship(external.RelationshipType, external.Uri).Id;
                }

                return ids[id] = mapped ?? id;
            }

            // Notes are rewritten from the tree on save, so only the part (with its separators) is needed.
            if (main.FootnotesPart == null && srcMain.FootnotesPart != null) main.AddPart(srcMain.FootnotesPart);
            if (main.EndnotesPart == null && srcMain.EndnotesPart != null) main.AddPart(srcMain.EndnotesPart);

            foreach (var section in srcDoc.Sections)
            {
                var copy = (Section)section.Clone(true);
                foreach (var node in copy.GetChildNodes(NodeType.Any, true).Append(copy))
                {
                    node.Document = this;
                    var elements = new List<OpenXmlElement?>();
                    elements.AddRange(node.Wrappers);
                    elements.Add((node as LeafNode)?.Element);
                    elements.Add((node as CompositeNode)?.Shell);
                    elements.Add((node as Notes.Footnote)?.ReferenceRun);
                    elements.Add((node as Section)?.SectPr);
                    foreach (var element in elements.Where(e => e != null)) Relink(element!, Map);
                    if (node is HeaderFooter hf && hf.RelationshipId != null) hf.RelationshipId = Map(hf.RelationshipId);
                }

                copy.ParentNode = this;
                this.Children.Add(copy);
            }

            this.Layout = null;
        }

        private static void Relink(OpenXmlElement element, Func<string, string> map)
        {
            foreach (var e in element.Descendants().Prepend(element))
            {
                foreach (var attribute in e.GetAttributes().Where(a => a.NamespaceUri == RelationshipsNs && a.Value != null))
                    e.SetAttribute(new OpenXmlAttribute(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, map(attribute.Value!)));
            }
        }
    }
}
