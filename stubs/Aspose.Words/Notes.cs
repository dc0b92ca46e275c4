// Stand-in for Aspose.Words (package not served): footnotes and endnotes as inline nodes holding their
// paragraphs, read from and written back to footnotes.xml / endnotes.xml.
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Notes
{
    public enum FootnoteType
    {
        Footnote,
        Endnote,
    }

    public enum EndnotePosition
    {
        EndOfDocument,
        EndOfSection,
    }

    public class EndnoteOptions
    {
        private readonly Document doc;

        internal EndnoteOptions(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>w:endnotePr/w:pos in settings.xml: sectEnd is end of section, anything else end of document.</summary>
        public EndnotePosition Position
        {
            get
            {
                var pos = this.doc.Package.MainDocumentPart?.DocumentSettingsPart?.Settings?
                    .GetFirstChild<W.EndnoteDocumentWideProperties>()?.GetFirstChild<W.EndnotePosition>();
                return pos?.Val?.Value == W.EndnotePositionValues.SectionEnd ? EndnotePosition.EndOfSection : EndnotePosition.EndOfDocument;
            }
        }
    }

    public class Footnote : Aspose.Words.Story
    {
        /// <summary>The w:r holding the w:footnoteReference / w:endnoteReference.</summary>
        internal OpenXmlElement ReferenceRun;

        internal Footnote(Document doc, FootnoteType type, OpenXmlElement referenceRun, OpenXmlElement shell) : base(doc, shell)
        {
            this.FootnoteType = type;
            this.ReferenceRun = referenceRun;
        }

        public override NodeType NodeType => NodeType.Footnote;

        public FootnoteType FootnoteType { get; }

        /// <summary>Set by <see cref="Document.UpdateActualReferenceMarks"/>.</summary>
        public string ActualReferenceMark { get; internal set; } = string.Empty;

        public Font Font => new(
            () => ((W.Run)this.ReferenceRun).RunProperties ??= new W.RunProperties(),
            () => ((W.Run)this.ReferenceRun).RunProperties);

        internal override void CopyState(Node source, bool isCloneChildren)
        {
            base.CopyState(source, isCloneChildren);
            this.ReferenceRun = ((Footnote)source).ReferenceRun.CloneNode(true);
        }

        /// <summary>The note body; the reference run is written by the document, which numbers the notes.</summary>
        internal OpenXmlElement NoteXml(int id)
        {
            var note = base.ToXml();
            note.SetAttribute(new OpenXmlAttribute("w", "id", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", id.ToString()));
            return note;
        }

        internal int NewId;

        internal override OpenXmlElement ToXml()
        {
            var run = this.ReferenceRun.CloneNode(true);
            var reference = run.ChildElements.First(e => e is W.FootnoteReference or W.EndnoteReference);
            reference.SetAttribute(new OpenXmlAttribute("w", "id", "http://schemas.openxmlformats.org/wordprocessingml/2006/main", this.NewId.ToString()));
            return run;
        }

        public override string GetText() => "\u0002" + base.GetText();
    }
}
