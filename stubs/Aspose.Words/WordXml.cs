// Stand-in for Aspose.Words (package not served): reading WordprocessingML into the node tree and
// writing it back.
using DocumentFormat.OpenXml;
using Aspose.Words.Notes;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    internal static class WordXml
    {
        internal const string WNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>Property children stay in a composite node's shell; the rest becomes child nodes.</summary>
        private static bool IsProperty(OpenXmlElement e) => e is W.ParagraphProperties or W.TableProperties or W.TableGrid
            or W.TableRowProperties or W.TablePropertyExceptions or W.TableCellProperties or W.SdtProperties
            or W.SdtEndCharProperties or W.RunProperties;

        /// <summary>Containers Aspose does not model as nodes: their content is read into the parent.</summary>
        private static bool IsWrapper(OpenXmlElement e) => e is W.InsertedRun or W.DeletedRun or W.MoveFromRun or W.MoveToRun
            or W.Hyperlink or W.SimpleField or W.BidirectionalOverride or W.BidirectionalEmbedding
            or W.SdtRun or W.SdtBlock or W.SdtRow or W.SdtCell
            or W.CustomXmlRun or W.CustomXmlBlock or W.CustomXmlRow or W.CustomXmlCell || e.LocalName == "smartTag";

        internal static OpenXmlElement ShellOf(OpenXmlElement e)
        {
            var shell = e.CloneNode(false);
            foreach (var child in e.ChildElements)
            {
                if (IsProperty(child)) shell.AppendChild(child.CloneNode(true));
                else if (child.LocalName == "sdtContent") shell.AppendChild(child.CloneNode(false));
            }

            return shell;
        }

        internal static void ReadChildren(Document doc, CompositeNode parent, OpenXmlElement container, List<OpenXmlElement> wrappers)
        {
            foreach (var child in container.ChildElements)
            {
                if (IsProperty(child) || child is W.ProofError) continue;
                // Hyperlinks and content controls are flattened here: their content becomes
                // children of the parent and the element survives only in each node's Wrappers,
                // whereas Aspose reads a hyperlink as field nodes and a content control as a
                // StructuredDocumentTag node.
                if (IsWrapper(child))
                {
                    var inner = new List<OpenXmlElement>(wrappers) { ShellOf(child) };
                    var content = child.ChildElements.FirstOrDefault(c => c.LocalName == "sdtContent");
                    if (child.LocalName == "sdt" && content == null) continue;
                    ReadChildren(doc, parent, content ?? child, inner);
                    continue;
                }

                var node = ReadNode(doc, child);
                node.Wrappers = new List<OpenXmlElement>(wrappers);
                node.ParentNode = parent;
                parent.Children.Add(node);
            }
        }

        internal static Node ReadNode(Document doc, OpenXmlElement e)
        {
            switch (e)
            {
                case W.Paragraph p:
                    return Composite(new Paragraph(doc, (W.Paragraph)ShellOf(p)), doc, p);
                case W.Table t:
                    return Composite(new Table(doc, ShellOf(t)), doc, t);
                case W.TableRow r:
                    return Composite(new Row(doc, ShellOf(r)), doc, r);
                case W.TableCell c:
                    return Composite(new Cell(doc, ShellOf(c)), doc, c);
                case W.BookmarkStart bs:
                    return new BookmarkStart(doc, (W.BookmarkStart)bs.CloneNode(true));
                case W.BookmarkEnd be:
                    return new BookmarkEnd(doc, (W.BookmarkEnd)be.CloneNode(true));
                case W.Run run:
                    return ReadRun(doc, run);
                default:
                    var type = e.LocalName switch
                    {
                        "oMath" or "oMathPara" => NodeType.OfficeMath,
                        _ => NodeType.Any,
                    };
                    return new OpaqueNode(doc, e.CloneNode(true), type);
            }
        }

        private static Node ReadRun(Document doc, W.Run run)
        {
            var fnRef = run.GetFirstChild<W.FootnoteReference>();
            var enRef = run.GetFirstChild<W.EndnoteReference>();
            if (fnRef != null || enRef != null)
            {
                var type = fnRef != null ? FootnoteType.Footnote : FootnoteType.Endnote;
                string id = fnRef?.Id?.Value.ToString() ?? enRef!.Id!.Value.ToString();
                OpenXmlElement? body = doc.FindNote(type, id);
                var footnote = new Footnote(doc, type, run.CloneNode(true), body != null ? ShellOf(body) : (type == FootnoteType.Footnote ? new W.Footnote() : new W.Endnote()));
                if (body != null) ReadChildren(doc, footnote, body, new List<OpenXmlElement>());
                return footnote;
            }

            if (run.GetFirstChild<W.FootnoteReferenceMark>() != null || run.GetFirstChild<W.EndnoteReferenceMark>() != null)
                return new SpecialChar(doc, run.CloneNode(true), NodeType.SpecialChar);

            var fldChar = run.GetFirstChild<W.FieldChar>();
            if (fldChar != null)
            {
                var type = fldChar.FieldCharType?.Value == W.FieldCharValues.Begin ? NodeType.FieldStart
                    : fldChar.FieldCharType?.Value == W.FieldCharValues.Separate ? NodeType.FieldSeparator : NodeType.FieldEnd;
                return new SpecialChar(doc, run.CloneNode(true), type);
            }

            // A drawing, picture or embedded object becomes one opaque Shape node holding the
            // whole run, with no child nodes read from it, while an Aspose Shape is a composite
            // node with children of its own.
            if (run.ChildElements.Any(c => c is W.Drawing or W.Picture or W.EmbeddedObject || c.LocalName == "AlternateContent"))
                return new OpaqueNode(doc, run.CloneNode(true), NodeType.Shape);

            // A comment becomes an opaque node holding only its reference run, and the comment's
            // paragraphs are not read; an Aspose Comment node contains them.
            if (run.GetFirstChild<W.CommentReference>() != null)
                return new OpaqueNode(doc, run.CloneNode(true), NodeType.Comment);

            return new Run(doc, (W.Run)run.CloneNode(true));
        }

        private static CompositeNode Composite(CompositeNode node, Document doc, OpenXmlElement e)
        {
            ReadChildren(doc, node, e, new List<OpenXmlElement>());
            return node;
        }

        /// <summary>
        /// Writes the nodes into target; consecutive nodes that shared a container element when read
        /// go back into one copy of it.
        /// </summary>
        internal static void AppendGrouped(OpenXmlElement target, IReadOnlyList<Node> nodes, int depth)
        {
            int i = 0;
            while (i < nodes.Count)
            {
                var node = nodes[i];
                if (node.Wrappers.Count <= depth)
                {
                    target.AppendChild(node.ToXml());
                    i++;
                    continue;
                }

                var wrapper = node.Wrappers[depth];
                int j = i;
                while (j < nodes.Count && nodes[j].Wrappers.Count > depth && ReferenceEquals(nodes[j].Wrappers[depth], wrapper)) j++;

                var copy = wrapper.CloneNode(true);
                var content = copy.ChildElements.FirstOrDefault(c => c.LocalName == "sdtContent") ?? copy;
                AppendGrouped(content, nodes.Skip(i).Take(j - i).ToList(), depth + 1);
                target.AppendChild(copy);
                i = j;
            }
        }

        internal static string RunText(OpenXmlElement run)
        {
            var text = new System.Text.StringBuilder();
            foreach (var child in run.ChildElements)
            {
                switch (child)
                {
                    case W.Text t:
                        text.Append(t.Text);
                        break;
                    case W.DeletedText dt:
                        text.Append(dt.Text);
                        break;
                    case W.TabChar:
                    case W.PositionalTab:
                        text.Append('\t');
                        break;
                    case W.Break br:
                        text.Append(br.Type?.Value == W.BreakValues.Page ? '\f' : br.Type?.Value == W.BreakValues.Column ? '\u000e' : '\v');
                        break;
                    case W.CarriageReturn:
                        text.Append('\v');
                        break;
                    case W.NoBreakHyphen:
                        text.Append('\u001e');
                        break;
                    case W.SoftHyphen:
                        text.Append('\u001f');
                        break;
                    case W.SymbolChar sym when sym.Char?.Value is { } hex && int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int code):
                        text.Append((char)(code >= 0xF000 ? code - 0xF000 : code));
                        break;
                }
            }

            return text.ToString();
        }
    }
}
