// Stand-in for Aspose.Words (package not served): tracked changes, read from the w:ins / w:del /
// w:moveFrom / w:moveTo containers and w:rPrChange / w:pPrChange records the nodes were read with.
using System.Collections;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum RevisionType
    {
        Insertion,
        Deletion,
        FormatChange,
        /// <summary>
        /// This stub never produces StyleDefinitionChange, though Aspose reports tracked changes to
        /// style definitions with it; only revisions on runs and paragraphs are read here.
        /// </summary>
        StyleDefinitionChange,
        Moving,
    }

    public class RevisionGroup
    {
        internal RevisionGroup(string text, string author, RevisionType type)
        {
            this.Text = text;
            this.Author = author;
            this.RevisionType = type;
        }

        public string Text { get; }

        public string Author { get; }

        public RevisionType RevisionType { get; }
    }

    public class Revision
    {
        internal Revision(Node parentNode, RevisionType type, string author, DateTime dateTime, RevisionGroup? group)
        {
            this.ParentNode = parentNode;
            this.RevisionType = type;
            this.Author = author;
            this.DateTime = dateTime;
            this.Group = group;
        }

        public Node ParentNode { get; }

        public RevisionType RevisionType { get; }

        public string Author { get; }

        public DateTime DateTime { get; }

        /// <summary>Consecutive inserted, deleted or moved nodes read from one container; null for format changes.</summary>
        public RevisionGroup? Group { get; }
    }

    /// <summary>
    /// Unlike the Aspose class, this collection has no AcceptAll or RejectAll, and its Revision
    /// objects have no Accept or Reject, so tracked changes can only be read through it.
    /// </summary>
    public class RevisionCollection : IEnumerable<Revision>
    {
        private readonly List<Revision> revisions;

        internal RevisionCollection(Document doc)
        {
            this.revisions = new List<Revision>();
            var groups = new Dictionary<OpenXmlElement, RevisionGroup>(ReferenceEqualityComparer.Instance);
            var all = doc.GetChildNodes(NodeType.Any, true).ToList();

            foreach (var node in all)
            {
                var wrapper = node.Wrappers.LastOrDefault(w => w is W.InsertedRun or W.DeletedRun or W.MoveFromRun or W.MoveToRun);
                if (wrapper != null && node is LeafNode)
                {
                    var type = wrapper is W.InsertedRun ? RevisionType.Insertion : wrapper is W.DeletedRun ? RevisionType.Deletion : RevisionType.Moving;
                    if (!groups.TryGetValue(wrapper, out var group))
                    {
                        string text = string.Concat(all.Where(n => n is LeafNode && n.Wrappers.Contains(wrapper)).Select(n => n.GetText()));
                        group = groups[wrapper] = new RevisionGroup(text, Attribute(wrapper, "author"), type);
                    }

                    this.revisions.Add(new Revision(node, type, group.Author, Date(wrapper), group));
                }

                var change = node switch
                {
                    Run run => (OpenXmlElement?)((W.Run)run.Element).RunProperties?.GetFirstChild<W.RunPropertiesChange>(),
                    Paragraph p => ((W.Paragraph)p.Shell!).ParagraphProperties?.GetFirstChild<W.ParagraphPropertiesChange>(),
                    _ => null,
                };
                if (change != null)
                    this.revisions.Add(new Revision(node, RevisionType.FormatChange, Attribute(change, "author"), Date(change), null));

                if (node is Paragraph paragraph)
                {
                    var mark = ((W.Paragraph)paragraph.Shell!).ParagraphProperties?.ParagraphMarkRunProperties;
                    var inserted = (OpenXmlElement?)mark?.GetFirstChild<W.Inserted>();
                    var deleted = (OpenXmlElement?)mark?.GetFirstChild<W.Deleted>();
                    foreach (var (element, type) in new[] { (inserted, RevisionType.Insertion), (deleted, RevisionType.Deletion) })
                    {
                        if (element == null) continue;
                        var group = new RevisionGroup("\r", Attribute(element, "author"), type);
                        this.revisions.Add(new Revision(node, type, group.Author, Date(element), group));
                    }
                }
            }
        }

        private static string Attribute(OpenXmlElement e, string name) =>
            e.GetAttributes().FirstOrDefault(a => a.LocalName == name).Value ?? string.Empty;

        private static DateTime Date(OpenXmlElement e) =>
            DateTime.TryParse(Attribute(e, "date"), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var d) ? d : DateTime.MinValue;

        public int Count => this.revisions.Count;

        public Revision this[int index] => this.revisions[index];

        public IEnumerator<Revision> GetEnumerator() => this.revisions.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
