// Stand-in for Aspose.Slides (package not served): speaker notes and comment authors, read from the
// notes-slide and comment parts of the package (DocumentFormat.OpenXml).
using System.Collections;
using DocumentFormat.OpenXml.Packaging;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public interface INotesSlideManager
    {
        /// <summary>Null when the slide has no notes slide.</summary>
        INotesSlide NotesSlide { get; }
        INotesSlide AddNotesSlide();
        void RemoveNotesSlide();
    }

    public interface INotesSlide
    {
        /// <summary>The text frame of the notes body placeholder; null when there is none.</summary>
        ITextFrame NotesTextFrame { get; }
    }

    internal sealed class NotesSlideManager(SlidePart part) : INotesSlideManager
    {
        public INotesSlide NotesSlide => part.NotesSlidePart is { } notes ? new NotesSlide(notes) : null;

        /// <summary>Returns the slide's notes slide, first making one with an empty body placeholder if it has none.</summary>
        public INotesSlide AddNotesSlide()
        {
            if (NotesSlide is { } existing) return existing;
            var notes = part.AddNewPart<NotesSlidePart>();
            notes.NotesSlide = new P.NotesSlide(
                new P.CommonSlideData(
                    new P.ShapeTree(
                        new P.NonVisualGroupShapeProperties(
                            new P.NonVisualDrawingProperties { Id = 1, Name = string.Empty },
                            new P.NonVisualGroupShapeDrawingProperties(),
                            new P.ApplicationNonVisualDrawingProperties()),
                        new P.GroupShapeProperties(),
                        new P.Shape(
                            new P.NonVisualShapeProperties(
                                new P.NonVisualDrawingProperties { Id = 2, Name = "Notes Placeholder 1" },
                                new P.NonVisualShapeDrawingProperties(),
                                new P.ApplicationNonVisualDrawingProperties(new P.PlaceholderShape { Type = P.PlaceholderValues.Body, Index = 1 })),
                            new P.ShapeProperties(),
                            new P.TextBody(new DocumentFormat.OpenXml.Drawing.BodyProperties(), new DocumentFormat.OpenXml.Drawing.ListStyle(), new DocumentFormat.OpenXml.Drawing.Paragraph())))),
                new P.ColorMapOverride(new DocumentFormat.OpenXml.Drawing.MasterColorMapping()));
            notes.AddPart(part);
            if (part.OpenXmlPackage is PresentationDocument doc && doc.PresentationPart?.NotesMasterPart is { } master) notes.AddPart(master);
            return new NotesSlide(notes);
        }

        public void RemoveNotesSlide()
        {
            if (part.NotesSlidePart is { } notes) part.DeletePart(notes);
        }
    }

    internal sealed class NotesSlide(NotesSlidePart part) : INotesSlide
    {
        public ITextFrame NotesTextFrame
        {
            get
            {
                var body = part.NotesSlide?.CommonSlideData?.ShapeTree?.Elements<P.Shape>()
                    .FirstOrDefault(shape => shape.NonVisualShapeProperties?.ApplicationNonVisualDrawingProperties
                        ?.PlaceholderShape?.Type?.Value == P.PlaceholderValues.Body)
                    ?.TextBody;
                return body is null ? null : new TextFrame(body, null, null);
            }
        }
    }

    public interface ICommentAuthorCollection : IEnumerable<ICommentAuthor>
    {
        int Count { get; }
    }

    public interface ICommentAuthor
    {
        string Name { get; }
        ICommentCollection Comments { get; }
    }

    public interface ICommentCollection
    {
        int Count { get; }
    }

    internal sealed class CommentAuthorCollection(Presentation owner) : ICommentAuthorCollection
    {
        private List<ICommentAuthor> Items() =>
            owner.Document?.PresentationPart?.CommentAuthorsPart?.CommentAuthorList?.Elements<P.CommentAuthor>()
                .Select(author => (ICommentAuthor)new CommentAuthor(owner, author)).ToList()
            ?? new List<ICommentAuthor>();

        public int Count => Items().Count;
        public IEnumerator<ICommentAuthor> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class CommentAuthor(Presentation owner, P.CommentAuthor author) : ICommentAuthor
    {
        public string Name => author.Name?.Value ?? string.Empty;

        /// <summary>The author's comments on every slide (slide comment parts name their author by id).</summary>
        public ICommentCollection Comments => new CommentCollection(
            owner.Part.SlideParts
                .SelectMany(slide => slide.SlideCommentsPart?.CommentList?.Elements<P.Comment>() ?? Enumerable.Empty<P.Comment>())
                .Count(comment => comment.AuthorId?.Value == author.Id?.Value));
    }

    /// <summary>
    /// Only a count is kept here, whereas the comment collection in Aspose.Slides holds the
    /// comments themselves.
    /// </summary>
    internal sealed class CommentCollection(int count) : ICommentCollection
    {
        public int Count => count;
    }
}
