// Stand-in for Aspose.Words (package not served): the node tree the callers walk and edit.
// Each node keeps the WordprocessingML it was read from (DocumentFormat.OpenXml); Document writes the
// tree back to WordprocessingML on Save.
using System.Collections;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum NodeType
    {
        Any,
        Document,
        Section,
        Body,
        HeaderFooter,
        Table,
        Row,
        Cell,
        Paragraph,
        BookmarkStart,
        BookmarkEnd,
        Run,
        SpecialChar,
        FieldStart,
        FieldSeparator,
        FieldEnd,
        Footnote,
        Comment,
        Shape,
        OfficeMath,
        StructuredDocumentTag,
    }

    public abstract class Node
    {
        /// <summary>Inline or block containers (w:ins, w:hyperlink, w:sdt ...) the node sat in, outermost first.</summary>
        internal List<OpenXmlElement> Wrappers = new();

        internal Node(Document? doc)
        {
            this.Document = doc!;
        }

        public Document Document { get; internal set; }

        public CompositeNode? ParentNode { get; internal set; }

        public abstract NodeType NodeType { get; }

        public Node? PreviousSibling
        {
            get
            {
                if (this.ParentNode == null) return null;
                int i = this.ParentNode.Children.IndexOf(this);
                return i > 0 ? this.ParentNode.Children[i - 1] : null;
            }
        }

        public Node? NextSibling
        {
            get
            {
                if (this.ParentNode == null) return null;
                int i = this.ParentNode.Children.IndexOf(this);
                return i >= 0 && i + 1 < this.ParentNode.Children.Count ? this.ParentNode.Children[i + 1] : null;
            }
        }

        public void Remove()
        {
            if (this.Document != null && this.ParentNode != null && this.Document.TrackDeletion(this)) return;
            this.ParentNode?.Children.Remove(this);
            this.ParentNode = null;
        }

        public Node Clone(bool isCloneChildren)
        {
            var clone = (Node)this.MemberwiseClone();
            clone.ParentNode = null;
            clone.Wrappers = new List<OpenXmlElement>(this.Wrappers);
            clone.CopyState(this, isCloneChildren);
            return clone;
        }

        internal virtual void CopyState(Node source, bool isCloneChildren)
        {
        }

        public CompositeNode? GetAncestor(NodeType ancestorType)
        {
            for (var p = this.ParentNode; p != null; p = p.ParentNode)
            {
                if (p.NodeType == ancestorType) return p;
            }

            return null;
        }

        public virtual string GetText() => string.Empty;

        /// <summary>The WordprocessingML of this node (not of its wrappers).</summary>
        internal abstract OpenXmlElement ToXml();
    }

    public abstract class CompositeNode : Node, IEnumerable<Node>
    {
        internal List<Node> Children = new();

        /// <summary>The element with attributes and property children, without content.</summary>
        internal OpenXmlElement? Shell;

        internal CompositeNode(Document? doc, OpenXmlElement? shell) : base(doc)
        {
            this.Shell = shell;
        }

        public Node? FirstChild => this.Children.Count > 0 ? this.Children[0] : null;

        public Node? LastChild => this.Children.Count > 0 ? this.Children[^1] : null;

        public int Count => this.Children.Count;

        public bool HasChildNodes => this.Children.Count > 0;

        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            var result = new List<Node>();
            // Aspose's GetChildNodes returns a live collection that follows later inserts and
            // removals. This stub copies the matching nodes once, in depth-first document order,
            // so edits made afterwards do not show in it.
            Collect(this, nodeType, isDeep, result);
            return new NodeCollection(result);
        }

        private static void Collect(CompositeNode parent, NodeType nodeType, bool isDeep, List<Node> result)
        {
            foreach (var child in parent.Children)
            {
                if (nodeType == NodeType.Any || child.NodeType == nodeType) result.Add(child);
                if (isDeep && child is CompositeNode composite) Collect(composite, nodeType, true, result);
            }
        }

        public T AppendChild<T>(T newChild) where T : Node
        {
            return this.InsertAt(newChild, () => this.Children.Count);
        }

        public T PrependChild<T>(T newChild) where T : Node
        {
            return this.InsertAt(newChild, () => 0);
        }

        /// <summary>A null reference node appends at the end, as Aspose does.</summary>
        public T InsertBefore<T>(T newChild, Node? refChild) where T : Node
        {
            return this.InsertAt(newChild, () => refChild == null ? this.Children.Count : this.IndexOfChild(refChild));
        }

        /// <summary>A null reference node inserts at the start, as Aspose does.</summary>
        public T InsertAfter<T>(T newChild, Node? refChild) where T : Node
        {
            return this.InsertAt(newChild, () => refChild == null ? 0 : this.IndexOfChild(refChild) + 1);
        }

        public void RemoveAllChildren()
        {
            foreach (var child in this.Children) child.ParentNode = null;
            this.Children.Clear();
        }

        private int IndexOfChild(Node refChild)
        {
            int index = this.Children.IndexOf(refChild);
            if (index < 0) throw new ArgumentException("The reference node is not a child of this node.");
            return index;
        }

        private T InsertAt<T>(T newChild, Func<int> index) where T : Node
        {
            // A node that sits elsewhere in the tree is moved, not copied.
            newChild.Remove();
            // Aspose rejects, with an exception, a node made by another document and a node type
            // the parent cannot hold (a run placed straight in a body, for one). This stub inserts
            // any node and keeps a node's own Document when it already has one.
            this.Children.Insert(index(), newChild);
            newChild.ParentNode = this;
            newChild.Document ??= this.Document;
            return newChild;
        }

        internal override void CopyState(Node source, bool isCloneChildren)
        {
            this.Shell = ((CompositeNode)source).Shell?.CloneNode(true);
            this.Children = new List<Node>();
            if (!isCloneChildren) return;
            foreach (var child in ((CompositeNode)source).Children)
            {
                var c = child.Clone(true);
                c.ParentNode = this;
                this.Children.Add(c);
            }
        }

        public override string GetText() => string.Concat(this.Children.Select(c => c.GetText()));

        public IEnumerator<Node> GetEnumerator() => this.Children.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        internal override OpenXmlElement ToXml()
        {
            var element = this.Shell!.CloneNode(true);
            WordXml.AppendGrouped(ContentTarget(element), this.Children, 0);
            return element;
        }

        internal virtual OpenXmlElement ContentTarget(OpenXmlElement element) => element;
    }

    /// <summary>A snapshot of the nodes found when it was made.</summary>
    public class NodeCollection : IEnumerable<Node>
    {
        private readonly List<Node> nodes;

        internal NodeCollection(List<Node> nodes)
        {
            this.nodes = nodes;
        }

        public int Count => this.nodes.Count;

        /// <summary>
        /// Aspose also takes negative indexes counted from the end (-1 for the last node), but here
        /// a negative index throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public Node this[int index] => this.nodes[index];

        public IEnumerator<Node> GetEnumerator() => this.nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class ParagraphCollection : IEnumerable<Paragraph>
    {
        private readonly CompositeNode parent;

        internal ParagraphCollection(CompositeNode parent)
        {
            this.parent = parent;
        }

        public int Count => this.parent.Children.OfType<Paragraph>().Count();

        public IEnumerator<Paragraph> GetEnumerator() => this.parent.Children.OfType<Paragraph>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class SectionCollection : IEnumerable<Section>
    {
        private readonly Document doc;

        internal SectionCollection(Document doc)
        {
            this.doc = doc;
        }

        public int Count => this.doc.Children.OfType<Section>().Count();

        /// <summary>
        /// Aspose's SectionCollection takes negative indexes counted from the end as well, but here
        /// ElementAt throws ArgumentOutOfRangeException for them and for indexes past the last
        /// section.
        /// </summary>
        public Section this[int index] => this.doc.Children.OfType<Section>().ElementAt(index);

        public IEnumerator<Section> GetEnumerator() => this.doc.Children.OfType<Section>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class Section : CompositeNode
    {
        internal Section(Document doc, W.SectionProperties sectPr) : base(doc, null)
        {
            this.SectPr = sectPr;
        }

        internal W.SectionProperties SectPr;

        public override NodeType NodeType => NodeType.Section;

        public Body Body => this.Children.OfType<Body>().First();

        public HeaderFooterCollection HeadersFooters => new(this);

        public PageSetup PageSetup => new(this);

        internal override void CopyState(Node source, bool isCloneChildren)
        {
            base.CopyState(source, isCloneChildren);
            this.SectPr = (W.SectionProperties)((Section)source).SectPr.CloneNode(true);
        }

        internal override OpenXmlElement ToXml() => throw new InvalidOperationException("Sections are written by the document.");
    }

    public class PageSetup
    {
        private readonly Section section;

        internal PageSetup(Section section)
        {
            this.section = section;
        }

        /// <summary>
        /// Aspose's PageSetup lets callers set this and the size and margin values below. In this
        /// stub they are all read-only views of the section's properties, so page setup cannot be
        /// changed through them.
        /// </summary>
        public bool DifferentFirstPageHeaderFooter
        {
            get
            {
                var titlePg = this.section.SectPr.GetFirstChild<W.TitlePage>();
                return titlePg != null && (titlePg.Val == null || titlePg.Val.Value);
            }
        }

        /// <summary>Points (the section's w:pgSz, twips / 20); Letter when the section names none.</summary>
        public double PageWidth => (this.section.SectPr.GetFirstChild<W.PageSize>()?.Width?.Value ?? 12240U) / 20.0;

        public double PageHeight => (this.section.SectPr.GetFirstChild<W.PageSize>()?.Height?.Value ?? 15840U) / 20.0;

        /// <summary>Points (the section's w:pgMar); one inch when the section names none.</summary>
        public double LeftMargin => (this.section.SectPr.GetFirstChild<W.PageMargin>()?.Left?.Value ?? 1440U) / 20.0;

        public double RightMargin => (this.section.SectPr.GetFirstChild<W.PageMargin>()?.Right?.Value ?? 1440U) / 20.0;

        public double TopMargin => (this.section.SectPr.GetFirstChild<W.PageMargin>()?.Top?.Value ?? 1440) / 20.0;

        public double BottomMargin => (this.section.SectPr.GetFirstChild<W.PageMargin>()?.Bottom?.Value ?? 1440) / 20.0;

        /// <summary>A document-wide setting (w:evenAndOddHeaders in settings.xml).</summary>
        public bool OddAndEvenPagesHeaderFooter
        {
            get
            {
                var flag = this.section.Document.Package.MainDocumentPart?.DocumentSettingsPart?.Settings?.GetFirstChild<W.EvenAndOddHeaders>();
                return flag != null && (flag.Val == null || flag.Val.Value);
            }
        }
    }

    public abstract class Story : CompositeNode
    {
        internal Story(Document doc, OpenXmlElement? shell) : base(doc, shell)
        {
        }

        public ParagraphCollection Paragraphs => new(this);

        public Paragraph? FirstParagraph => this.Children.OfType<Paragraph>().FirstOrDefault();

        public Paragraph? LastParagraph => this.Children.OfType<Paragraph>().LastOrDefault();
    }

    public class Body : Story
    {
        internal Body(Document doc) : base(doc, new W.Body())
        {
        }

        public override NodeType NodeType => NodeType.Body;
    }

    public enum HeaderFooterType
    {
        HeaderEven,
        HeaderPrimary,
        FooterEven,
        FooterPrimary,
        HeaderFirst,
        FooterFirst,
    }

    public class HeaderFooter : Story
    {
        /// <summary>The relationship id of the header/footer part it was read from.</summary>
        internal string? RelationshipId;

        internal HeaderFooter(Document doc, HeaderFooterType type, OpenXmlElement shell) : base(doc, shell)
        {
            this.HeaderFooterType = type;
        }

        public HeaderFooterType HeaderFooterType { get; }

        public bool IsHeader => this.HeaderFooterType is HeaderFooterType.HeaderEven or HeaderFooterType.HeaderPrimary or HeaderFooterType.HeaderFirst;

        public override NodeType NodeType => NodeType.HeaderFooter;
    }

    public class HeaderFooterCollection : IEnumerable<HeaderFooter>
    {
        private readonly Section section;

        internal HeaderFooterCollection(Section section)
        {
            this.section = section;
        }

        public int Count => this.section.Children.OfType<HeaderFooter>().Count();

        public HeaderFooter? this[HeaderFooterType type] => this.section.Children.OfType<HeaderFooter>().FirstOrDefault(h => h.HeaderFooterType == type);

        public void Clear()
        {
            foreach (var hf in this.section.Children.OfType<HeaderFooter>().ToList()) hf.Remove();
        }

        public IEnumerator<HeaderFooter> GetEnumerator() => this.section.Children.OfType<HeaderFooter>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class Paragraph : CompositeNode
    {
        internal Paragraph(Document doc, W.Paragraph shell) : base(doc, shell)
        {
        }

        /// <summary>
        /// Aspose accepts any DocumentBase here, but this stub casts to Document, so any other
        /// DocumentBase fails with InvalidCastException.
        /// </summary>
        public Paragraph(DocumentBase doc) : this((Document)doc, new W.Paragraph())
        {
        }

        public override NodeType NodeType => NodeType.Paragraph;

        public RunCollection Runs => new(this);

        public override string GetText() => base.GetText() + "\r";
    }

    public class RunCollection : IEnumerable<Run>
    {
        private readonly Paragraph paragraph;

        internal RunCollection(Paragraph paragraph)
        {
            this.paragraph = paragraph;
        }

        public int Count => this.paragraph.Children.OfType<Run>().Count();

        public IEnumerator<Run> GetEnumerator() => this.paragraph.Children.OfType<Run>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class Table : CompositeNode
    {
        internal Table(Document doc, OpenXmlElement shell) : base(doc, shell)
        {
        }

        public override NodeType NodeType => NodeType.Table;
    }

    public class Row : CompositeNode
    {
        internal Row(Document doc, OpenXmlElement shell) : base(doc, shell)
        {
        }

        public override NodeType NodeType => NodeType.Row;
    }

    public class Cell : Story
    {
        internal Cell(Document doc, OpenXmlElement shell) : base(doc, shell)
        {
        }

        public override NodeType NodeType => NodeType.Cell;
    }

    /// <summary>A node kept as read (w:r of a field character, drawing, math ...).</summary>
    public abstract class LeafNode : Node
    {
        internal OpenXmlElement Element;

        internal LeafNode(Document doc, OpenXmlElement element) : base(doc)
        {
            this.Element = element;
        }

        internal override void CopyState(Node source, bool isCloneChildren)
        {
            this.Element = ((LeafNode)source).Element.CloneNode(true);
        }

        internal override OpenXmlElement ToXml() => this.Element.CloneNode(true);
    }

    public class Run : LeafNode
    {
        internal Run(Document doc, W.Run element) : base(doc, element)
        {
        }

        /// <summary>
        /// This uses the same cast as Paragraph, so a DocumentBase that is not a Document throws
        /// InvalidCastException, where Aspose accepts it.
        /// </summary>
        public Run(DocumentBase doc) : this((Document)doc, new W.Run())
        {
        }

        public Run(DocumentBase doc, string text) : this(doc)
        {
            this.Text = text;
        }

        public override NodeType NodeType => NodeType.Run;

        public Font Font => new(() => ((W.Run)this.Element).RunProperties ??= new W.RunProperties(), () => ((W.Run)this.Element).RunProperties);

        public string Text
        {
            get => WordXml.RunText(this.Element);
            set
            {
                foreach (var child in this.Element.ChildElements.Where(c => c is not W.RunProperties).ToList()) child.Remove();
                this.Element.AppendChild(new W.Text(value ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
            }
        }

        public override string GetText() => this.Text;
    }

    /// <summary>A special character run: footnote/endnote reference mark (\u0002) or field characters.</summary>
    public class SpecialChar : LeafNode
    {
        private readonly NodeType nodeType;

        internal SpecialChar(Document doc, OpenXmlElement element, NodeType nodeType) : base(doc, element)
        {
            this.nodeType = nodeType;
        }

        public override NodeType NodeType => this.nodeType;

        public override string GetText() => this.nodeType switch
        {
            NodeType.FieldStart => "\u0013",
            NodeType.FieldSeparator => "\u0014",
            NodeType.FieldEnd => "\u0015",
            _ => "\u0002",
        };
    }

    /// <summary>Content the callers do not reach into (drawings, math, comment marks ...), written back as read.</summary>
    internal sealed class OpaqueNode : LeafNode
    {
        private readonly NodeType nodeType;

        internal OpaqueNode(Document doc, OpenXmlElement element, NodeType nodeType) : base(doc, element)
        {
            this.nodeType = nodeType;
        }

        public override NodeType NodeType => this.nodeType;
    }

    public class BookmarkStart : LeafNode
    {
        internal BookmarkStart(Document doc, W.BookmarkStart element) : base(doc, element)
        {
        }

        public override NodeType NodeType => NodeType.BookmarkStart;

        public string Name
        {
            get => ((W.BookmarkStart)this.Element).Name?.Value ?? string.Empty;
            set => ((W.BookmarkStart)this.Element).Name = value;
        }

        internal string Id => ((W.BookmarkStart)this.Element).Id?.Value ?? string.Empty;
    }

    public class BookmarkEnd : LeafNode
    {
        internal BookmarkEnd(Document doc, W.BookmarkEnd element) : base(doc, element)
        {
        }

        public override NodeType NodeType => NodeType.BookmarkEnd;

        /// <summary>Set when the end is read or made; WordprocessingML names only the start.</summary>
        internal string? KnownName;

        /// <summary>WordprocessingML names only the start; the end's name is the start's with the same id.</summary>
        public string Name
        {
            get
            {
                if (this.KnownName != null) return this.KnownName;
                string id = ((W.BookmarkEnd)this.Element).Id?.Value ?? string.Empty;
                return this.Document?.GetChildNodes(NodeType.BookmarkStart, true).Cast<BookmarkStart>()
                    .FirstOrDefault(b => b.Id == id)?.Name ?? string.Empty;
            }
        }
    }
}
