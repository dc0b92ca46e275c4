// Stand-in for Aspose.Words (package not served): layout options and page lookups. The stand-in has
// no layout engine: a node's page comes from the page breaks the document itself records (explicit
// page breaks, Word's last-rendered page breaks, page-break-before paragraphs and new-page section
// breaks), counted in document order from page 1.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Layout
{
    public enum RevisionColor
    {
        Auto,
        Black,
        Blue,
        Turquoise,
        BrightGreen,
        Pink,
        Red,
        Yellow,
        White,
        DarkBlue,
        Teal,
        Green,
        Violet,
        DarkRed,
        DarkYellow,
        Gray50,
        Gray25,
        ClassicRed,
        ClassicBlue,
        ByAuthor,
        NoHighlight,
    }

    public enum RevisionTextEffect
    {
        None,
        Color,
        Bold,
        Italic,
        Underline,
        DoubleUnderline,
        StrikeThrough,
        DoubleStrikeThrough,
        Hidden,
    }

    public enum CommentDisplayMode
    {
        Hide,
        ShowInBalloons,
        ShowInAnnotations,
    }

    /// <summary>Kept with the document; LibreOffice draws revisions and comments as the document's own settings say.</summary>
    public class RevisionOptions
    {
        public bool ShowRevisionMarks { get; set; } = true;

        public bool ShowRevisionBars { get; set; } = true;

        public RevisionColor InsertedTextColor { get; set; } = RevisionColor.ByAuthor;

        public RevisionColor DeletedTextColor { get; set; } = RevisionColor.ByAuthor;

        public RevisionColor MovedFromTextColor { get; set; } = RevisionColor.ByAuthor;

        public RevisionColor MovedToTextColor { get; set; } = RevisionColor.ByAuthor;

        public RevisionTextEffect InsertedTextEffect { get; set; } = RevisionTextEffect.Underline;

        public RevisionTextEffect DeletedTextEffect { get; set; } = RevisionTextEffect.StrikeThrough;

        public RevisionTextEffect MovedFromTextEffect { get; set; } = RevisionTextEffect.DoubleStrikeThrough;

        public RevisionTextEffect MovedToTextEffect { get; set; } = RevisionTextEffect.DoubleUnderline;

        public RevisionColor RevisionBarsColor { get; set; } = RevisionColor.Red;

        public Aspose.Words.Drawing.HorizontalAlignment RevisionBarsPosition { get; set; } = Aspose.Words.Drawing.HorizontalAlignment.Outside;
    }

    public class LayoutOptions
    {
        public RevisionOptions RevisionOptions { get; } = new();

        public CommentDisplayMode CommentDisplayMode { get; set; } = CommentDisplayMode.ShowInBalloons;

        public IPageLayoutCallback? Callback { get; set; }
    }

    public enum PageLayoutEvent
    {
        None,

        /// <summary>A page has been laid out (PageIndex is zero-based).</summary>
        Progress,

        /// <summary>Layout is built; pagination of the pages starts.</summary>
        StartingPagination,

        /// <summary>A page is paginated (PageIndex is zero-based).</summary>
        PageLayoutDone,
    }

    public interface IPageLayoutCallback
    {
        void Notify(PageLayoutCallbackArgs args);
    }

    public class PageLayoutCallbackArgs
    {
        internal PageLayoutCallbackArgs(PageLayoutEvent @event, Document document, int pageIndex)
        {
            this.Event = @event;
            this.Document = document;
            this.PageIndex = pageIndex;
        }

        public PageLayoutEvent Event { get; }

        public Document Document { get; }

        public int PageIndex { get; }
    }

    /// <summary>One-based page indexes; 0 for a node the layout does not hold (e.g. added after it was built).</summary>
    public class LayoutCollector
    {
        private readonly Document doc;

        public LayoutCollector(Document doc)
        {
            this.doc = doc;
        }

        public Document Document => this.doc;

        private PageLayout Layout => this.doc.Layout ??= PageLayout.Build(this.doc);

        public int GetStartPageIndex(Node node) => this.Layout.Pages.TryGetValue(node, out var pages) ? pages.Start : 0;

        public int GetEndPageIndex(Node node) => this.Layout.Pages.TryGetValue(node, out var pages) ? pages.End : 0;

        /// <summary>The layout entity of the node (an opaque token for <see cref="LayoutEnumerator.Current"/>), or null.</summary>
        public object? GetEntity(Node node) => this.Layout.Entities.TryGetValue(node, out var entity) ? entity : null;

        public int GetNumPagesSpanned(Node node) => this.Layout.Pages.TryGetValue(node, out var pages) ? pages.End - pages.Start : 0;

        public void Clear() => this.doc.Layout = null;
    }
}

namespace Aspose.Words.Layout
{
    public enum LayoutEntityType
    {
        None = 0,
        Page = 1,
        Column = 2,
        Row = 8,
        Cell = 16,
        Line = 32,
        Span = 64,
        Footnote = 256,
        Endnote = 512,
        HeaderFooter = 1024,
        TextBox = 2048,
        Comment = 4096,
        Note = 8192,
    }

    /// <summary>
    /// Walks the stand-in's layout entities in reading order: a span per inline node and a line per
    /// paragraph end. The stand-in has no layout engine, so it knows pages but not rectangles.
    /// </summary>
    public class LayoutEnumerator
    {
        private readonly Document doc;
        /// <summary>
        /// Starts null, so MoveNext and MovePrevious return false until Current is set from
        /// LayoutCollector.GetEntity, whereas Aspose's enumerator starts on the first page of the
        /// layout.
        /// </summary>
        private LayoutEntity? current;

        public LayoutEnumerator(Document doc)
        {
            this.doc = doc;
        }

        public Document Document => this.doc;

        private PageLayout Layout => this.doc.Layout ??= PageLayout.Build(this.doc);

        public object? Current
        {
            get => this.current;
            set => this.current = value as LayoutEntity ?? throw new ArgumentException("Not a layout entity of this document.", nameof(value));
        }

        /// <summary>
        /// Gives only Line (for a paragraph end) or Span (for any other node, and when nothing is
        /// current), whereas Aspose also reports Page, Column, Row, Cell and the other entity types
        /// of its layout tree.
        /// </summary>
        public LayoutEntityType Type => this.current?.Node is Paragraph ? LayoutEntityType.Line : LayoutEntityType.Span;

        public string? Text => this.current?.Node is Run run ? run.Text : null;

        public int PageIndex => this.current?.Page ?? 0;

        /// <summary>
        /// Aspose returns the entity's bounds in points on its page, but this stub throws for every
        /// entity, so code that places content by position cannot run against it.
        /// </summary>
        public System.Drawing.RectangleF Rectangle =>
            throw new NotSupportedException("The Aspose.Words stand-in has no layout engine, so entity rectangles are unknown.");

        /// <summary>
        /// Aspose moves to the next sibling under the current parent entity. Here all entities sit
        /// in one flat reading-order list, so one step can cross paragraphs and pages, and from a
        /// paragraph end it reaches the next paragraph's first inline node.
        /// </summary>
        public bool MoveNext() => this.Move(1);

        public bool MovePrevious() => this.Move(-1);

        private bool Move(int step)
        {
            if (this.current == null) return false;
            int index = this.current.Index + step;
            if (index < 0 || index >= this.Layout.Order.Count) return false;
            this.current = this.Layout.Order[index];
            return true;
        }
    }
}

namespace Aspose.Words
{
    internal sealed class LayoutEntity
    {
        internal LayoutEntity(int index, Node node, int page)
        {
            this.Index = index;
            this.Node = node;
            this.Page = page;
        }

        internal int Index { get; }

        internal Node Node { get; }

        internal int Page { get; }
    }

    internal sealed class PageLayout
    {
        internal readonly Dictionary<Node, (int Start, int End)> Pages = new(ReferenceEqualityComparer.Instance);

        /// <summary>Inline nodes and paragraph ends in reading order.</summary>
        internal readonly List<LayoutEntity> Order = new();

        internal readonly Dictionary<Node, LayoutEntity> Entities = new(ReferenceEqualityComparer.Instance);

        private int page = 1;

        /// <summary>Whether anything has been placed on the current page since it began.</summary>
        private bool content;

        internal int PageCount => this.page;

        private readonly List<Aspose.Words.Notes.Footnote> endnotes = new();

        private void VisitEndnotes()
        {
            foreach (var endnote in this.endnotes)
            {
                int start = this.page;
                foreach (var child in endnote.Children) this.Visit(child);
                this.Pages[endnote] = (start, this.page);
            }

            this.endnotes.Clear();
        }

        internal static PageLayout Build(Document doc)
        {
            var layout = new PageLayout();
            bool endOfSection = doc.EndnoteOptions.Position == Aspose.Words.Notes.EndnotePosition.EndOfSection;
            int start = layout.page;
            bool first = true;
            foreach (var section in doc.Sections)
            {
                var kind = section.SectPr.GetFirstChild<W.SectionType>()?.Val?.Value;
                if (!first && kind != W.SectionMarkValues.Continuous && kind != W.SectionMarkValues.NextColumn) layout.NewPage(false);
                first = false;
                int sectionStart = layout.page;
                layout.Visit(section.Body);
                if (endOfSection) layout.VisitEndnotes();
                layout.Pages[section] = (sectionStart, layout.page);
            }

            layout.VisitEndnotes();

            layout.Pages[doc] = (start, layout.page);
            return layout;
        }

        private void NewPage(bool explicitBreak)
        {
            if (explicitBreak || this.content) this.page++;
            this.content = false;
        }

        private void Visit(Node node)
        {
            if (node is Paragraph paragraph)
            {
                var pageBreakBefore = ((W.Paragraph)paragraph.Shell!).ParagraphProperties?.PageBreakBefore;
                if (pageBreakBefore != null && (pageBreakBefore.Val == null || pageBreakBefore.Val.Value)) this.NewPage(false);
            }

            int start = this.page;
            switch (node)
            {
                case Aspose.Words.Notes.Footnote { FootnoteType: Aspose.Words.Notes.FootnoteType.Endnote } endnote:
                    // An endnote's body sits at the end of its section or of the document.
                    this.endnotes.Add(endnote);
                    break;
                case CompositeNode composite:
                    // A footnote's body sits on the page of its reference.
                    foreach (var child in composite.Children) this.Visit(child);
                    if (node is Paragraph) this.content = true;
                    break;
                case LeafNode leaf:
                    start = this.VisitLeaf(leaf.Element, start);
                    break;
            }

            this.Pages[node] = (start, this.page);
            if (node is LeafNode or Paragraph)
            {
                var entity = new LayoutEntity(this.Order.Count, node, start);
                this.Order.Add(entity);
                this.Entities[node] = entity;
            }
        }

        private int VisitLeaf(OpenXmlElement element, int start)
        {
            bool before = true;
            foreach (var e in element.Descendants())
            {
                switch (e)
                {
                    case W.LastRenderedPageBreak:
                        this.NewPage(false);
                        if (before) start = this.page;
                        break;
                    case W.Break br when br.Type?.Value == W.BreakValues.Page:
                        this.NewPage(true);
                        break;
                    case W.Text t when t.Text.Length > 0:
                    case W.TabChar:
                    case W.Drawing:
                    case W.Picture:
                        this.content = true;
                        before = false;
                        break;
                }
            }

            return start;
        }
    }
}
