// Stand-in for Aspose.Words (package not served): a cursor that writes runs, paragraphs, breaks and
// bookmarks into the node tree.
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum BreakType
    {
        ParagraphBreak,
        PageBreak,
        ColumnBreak,
        LineBreak,
    }

    public class DocumentBuilder
    {
        /// <summary>Formatting applied to the runs the builder writes.</summary>
        private W.RunProperties runProperties = new();

        private Paragraph paragraph;

        /// <summary>The node the cursor stands before; null means the end of the paragraph.</summary>
        private Node? cursor;

        public DocumentBuilder(Document doc)
        {
            this.Document = doc;
            this.paragraph = null!;
            this.MoveToDocumentStart();
        }

        public Document Document { get; }

        public Font Font => new(() => this.runProperties, () => this.runProperties);

        public Paragraph CurrentParagraph => this.paragraph;

        public Node? CurrentNode => this.cursor;

        /// <summary>Before the first inline node of the document's first body paragraph.</summary>
        public void MoveToDocumentStart()
        {
            var body = this.Document.FirstSection!.Body;
            this.paragraph = body.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().FirstOrDefault()
                             ?? body.AppendChild(new Paragraph(this.Document));
            this.cursor = this.paragraph.FirstChild;
        }

        /// <summary>At the end of the last paragraph of the last section's body.</summary>
        public void MoveToDocumentEnd()
        {
            var body = this.Document.LastSection!.Body;
            this.paragraph = body.GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().LastOrDefault()
                             ?? body.AppendChild(new Paragraph(this.Document));
            this.cursor = null;
        }

        /// <summary>A paragraph puts the cursor at its end; an inline node puts it before that node.</summary>
        public void MoveTo(Node node)
        {
            if (node is Paragraph p)
            {
                this.paragraph = p;
                this.cursor = null;
                return;
            }

            var owner = node.ParentNode as Paragraph ?? node.GetAncestor(NodeType.Paragraph) as Paragraph
                        ?? throw new ArgumentException("The node is not inside a paragraph.", nameof(node));
            this.paragraph = owner;
            this.cursor = ReferenceEquals(node.ParentNode, owner) ? node : null;
        }

        public void Write(string text)
        {
            var run = new Run(this.Document, new W.Run((W.RunProperties)this.runProperties.CloneNode(true)));
            run.Text = text;
            this.Document.TrackInsertion(run);
            this.InsertNode(run);
        }

        public void Writeln(string text)
        {
            this.Write(text);
            this.Writeln();
        }

        /// <summary>Ends the current paragraph: what follows the cursor moves into a new paragraph with the same paragraph formatting.</summary>
        public void Writeln()
        {
            var next = (Paragraph)this.paragraph.Clone(false);
            this.paragraph.ParentNode!.InsertAfter(next, this.paragraph);
            if (this.cursor != null)
            {
                var moving = this.paragraph.Children.SkipWhile(n => !ReferenceEquals(n, this.cursor)).ToList();
                foreach (var node in moving) next.AppendChild(node);
            }

            this.paragraph = next;
            this.cursor = next.FirstChild;
        }

        public void InsertBreak(BreakType breakType)
        {
            if (breakType == BreakType.ParagraphBreak)
            {
                this.Writeln();
                return;
            }

            var br = new W.Break
            {
                Type = breakType switch
                {
                    BreakType.PageBreak => W.BreakValues.Page,
                    BreakType.ColumnBreak => W.BreakValues.Column,
                    _ => W.BreakValues.TextWrapping,
                },
            };
            this.InsertNode(new Run(this.Document, new W.Run((W.RunProperties)this.runProperties.CloneNode(true), br)));
        }

        /// <summary>The page setup of the section the cursor is in.</summary>
        public PageSetup PageSetup => ((this.paragraph.GetAncestor(NodeType.Section) as Section) ?? this.Document.LastSection!).PageSetup;

        /// <summary>An inline picture at the cursor, sized from its pixels and resolution (96 dpi when it names none).</summary>
        public Drawing.Shape InsertImage(byte[] imageBytes)
        {
            var shape = Drawing.Shape.Picture(this.Document, imageBytes);
            this.InsertNode(shape);
            return shape;
        }

        /// <summary>
        /// The HTML's paragraphs and tables go in before the cursor's paragraph (the paragraph is split first
        /// when the cursor is inside it). LibreOffice turns the HTML into WordprocessingML; pictures and
        /// hyperlink targets, which would need parts of their own, are left out, and so is every external
        /// resource the HTML names (there is no load option to ask).
        /// </summary>
        public void InsertHtml(string html)
        {
            string safe = Loading.ExternalResources.Html(html, null, null);
            byte[] content = System.Text.Encoding.UTF8.GetPreamble().Concat(System.Text.Encoding.UTF8.GetBytes(safe)).ToArray();
            byte[] docx = LibreOffice.Convert(content, ".html", "docx:MS Word 2007 XML", "HTML (StarWriter)");

            var blocks = new W.Body();
            using (var package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(new MemoryStream(docx), false))
            {
                foreach (var element in package.MainDocumentPart!.Document.Body!.ChildElements)
                {
                    if (element is W.SectionProperties) continue;
                    var copy = element.CloneNode(true);
                    foreach (var run in copy.Descendants<W.Run>().Where(r => r.ChildElements.Any(c => c is W.Drawing or W.Picture or W.EmbeddedObject)).ToList()) run.Remove();
                    foreach (var link in copy.Descendants<W.Hyperlink>().ToList())
                    {
                        foreach (var child in link.ChildElements.ToList())
                        {
                            child.Remove();
                            link.Parent!.InsertBefore(child, link);
                        }

                        link.Remove();
                    }

                    blocks.AppendChild(copy);
                }
            }

            if (this.cursor != null && !ReferenceEquals(this.cursor, this.paragraph.FirstChild)) this.Writeln();
            var holder = new Body(this.Document);
            WordXml.ReadChildren(this.Document, holder, blocks, new List<DocumentFormat.OpenXml.OpenXmlElement>());
            var parent = this.paragraph.ParentNode!;
            foreach (var node in holder.Children.ToList())
            {
                node.Remove();
                parent.InsertBefore(node, this.paragraph);
            }
        }

        public Node InsertNode(Node node)
        {
            this.paragraph.InsertBefore(node, this.cursor);
            return node;
        }

        public BookmarkStart StartBookmark(string bookmarkName)
        {
            int id = this.Document.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>()
                .Select(b => int.TryParse(b.Id, out int value) ? value : -1).DefaultIfEmpty(-1).Max() + 1;
            var start = new BookmarkStart(this.Document, new W.BookmarkStart { Id = id.ToString(), Name = bookmarkName });
            this.InsertNode(start);
            return start;
        }

        public BookmarkEnd EndBookmark(string bookmarkName)
        {
            var start = this.Document.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>()
                .LastOrDefault(b => b.Name == bookmarkName)
                ?? throw new InvalidOperationException($"No bookmark '{bookmarkName}' was started.");
            var end = new BookmarkEnd(this.Document, new W.BookmarkEnd { Id = start.Id }) { KnownName = bookmarkName };
            this.InsertNode(end);
            return end;
        }
    }
}
