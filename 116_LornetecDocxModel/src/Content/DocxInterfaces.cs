using System;
using System.Collections.Generic;
using System.Threading;
using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    // Note: Every interface in this file MUST have a corresponding
    // implementation, even if the sole purpose of the implementation is to return
    // unfrozen instances of the children specified by the interface.

    /// <summary>
    /// A range of content in a document that has some associated unique identifier.
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.bookmarkstart">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyBookmarkStart : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxBookmarkStart.Id" />
        BookmarkId Id { get; }

        /// <inheritdoc cref="DocxBookmarkStart.Name" />
        string Name { get; }
    }

    /// <summary>
    /// Ends the bookmark range whose start carries the same Id; it carries only the Id, and the
    /// name sits on the start.
    /// </summary>
    public interface IReadOnlyBookmarkEnd : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxBookmarkEnd.Id" />
        BookmarkId Id { get; }
    }

    /// <summary>
    /// Contains information about a comment's range start in a document's main document part.
    /// </summary>
    public interface IReadOnlyCommentRangeStart
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxCommentRangeStart.Id" />
        CommentId Id { get; }

        /// <inheritdoc cref="DocxCommentRangeStart.DisplacedByCustomXml" />
        DisplacedByCustomXml? DisplacedByCustomXml { get; }
    }

    /// <summary>
    /// Contains information about a comment's range end in a document's main document part.
    /// </summary>
    public interface IReadOnlyCommentRangeEnd
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxCommentRangeEnd.Id" />
        CommentId Id { get; }

        /// <inheritdoc cref="DocxCommentRangeEnd.DisplacedByCustomXml" />
        DisplacedByCustomXml? DisplacedByCustomXml { get; }
    }

    /// <summary>
    /// Absolute-position tab inside a run; alignment, relative-to and leader map to the matching
    /// attributes.
    /// </summary>
    public interface IReadOnlyPTab : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        PTabAlignment Alignment { get; }
        PTabRelativeTo RelativeTo { get; }
        PTabLeader Leader { get; }
    }

    /// <summary>
    /// Both values are nullable because the attributes are optional; null means the attribute is
    /// absent.
    /// </summary>
    public interface IReadOnlyBreak : IReadOnlyStyledRunContent
        , IReadOnlyRedlineHiddenAnnotation
    {
        /// <inheritdoc cref="DocxBreak.Type" />
        BreakType? Type { get; }

        /// <inheritdoc cref="DocxBreak.Clear" />
        BreakClear? Clear { get; }
    }

    /// <inheritdoc cref="DocxContentContainer" />
    public interface IReadOnlyAlternateContent
        : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxAlternateContent.Choices" />
        IEnumerable<IReadOnlyAlternateContentChoice> Choices { get; }

        /// <inheritdoc cref="DocxAlternateContent.Fallback" />
        IReadOnlyAlternateContentFallback Fallback { get; }

        /// <inheritdoc cref="DocxAlternateContent.Ignorable" />
        string Ignorable { get; }

        /// <inheritdoc cref="DocxAlternateContent.MustUnderstand" />
        string MustUnderstand { get; }

        /// <inheritdoc cref="DocxAlternateContent.ProcessContent" />
        string ProcessContent { get; }
    }

    /// <inheritdoc cref="DocxContentContainer" />
    public interface IReadOnlyAlternateContentChoice
        : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxAlternateContentChoice.Requires" />
        string Requires { get; }

        /// <inheritdoc cref="DocxAlternateContentChoice.Ignorable" />
        string Ignorable { get; }

        /// <inheritdoc cref="DocxAlternateContentChoice.MustUnderstand" />
        string MustUnderstand { get; }

        /// <inheritdoc cref="DocxAlternateContentChoice.ProcessContent" />
        string ProcessContent { get; }
    }

    /// <summary>
    /// Marks in the run text where a comment is anchored; Id matches the comment and its range
    /// start and end.
    /// </summary>
    public interface IReadOnlyCommentReference
        : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        CommentId Id { get; }
    }

    /// <summary>
    /// A field that consists of the field's instruction/code (w:instrText)
    /// and its result/values (w:t).
    /// </summary>
    public interface IReadOnlyComplexField : IField, IReadOnlyRevisable, IReadOnlyParagraphContent
    {
        /// <summary>
        /// Property rotates through elements containing the content of a simple or complex field.
        /// </summary>
        IEnumerable<IReadOnlyDocxContentContainer> Content { get; }

        /// <inheritdoc cref="DocxComplexField.ParagraphSpan" />
        int ParagraphSpan { get; }

        /// <inheritdoc cref="DocxComplexField.RunStyle" />
        Style<RunProperties> RunStyle { get; }
    }

    /// <summary>
    /// Root of the main document part; Body holds the content, and the namespace declarations are
    /// kept for writing back.
    /// </summary>
    public interface IReadOnlyDocument : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxDocument.Body" />
        IReadOnlyBody Body { get; }

        /// <inheritdoc cref="DocxDocument.NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations NamespaceDeclarations { get; }
    }

    /// <summary>
    /// An abstract building block of documents. Word content includes:
    /// text, tables, charts, comments, revision marks.
    /// </summary>
    public interface IReadOnlyDocxContent
    {
        // NOTE: List has complete overview of these members:
        // https://stackoverflow.com/a/12913914
        // https://stackoverflow.com/a/17830573

        IReadOnlyDocxContentContainer Parent { get; }

        /// <summary>
        /// Returns a writable copy detached from this tree, leaving the read-only instance
        /// unchanged.
        /// </summary>
        DocxContent Clone();

        /// <summary>
        /// Can yield more than one element, so a single content item may serialise to several XML
        /// elements; part is passed in for resolving relationships.
        /// </summary>
        IEnumerable<XElement> ToXElement(IModelPartContext part);

        /// <summary>
        /// Only siblings after this item, in document order; an item with no parent has none.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> ElementsAfterSelf();

        /// <summary>
        /// Walks upward from the parent to the root and does not include this item.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> Ancestors();

        IEnumerable<T> Ancestors<T>() where T : IReadOnlyDocxContent;
    }

    /// <summary>
    /// A container for multiple Word objects. It can have both siblings and children.
    /// </summary>
    public interface IReadOnlyDocxContentContainer : IReadOnlyDocxContent
    {
        // NOTE: List has complete overview of these members:
        // https://stackoverflow.com/a/12913914
        // https://stackoverflow.com/a/17830573

        IEnumerable<IReadOnlyDocxContent> Elements();

        /// <summary>
        /// Only direct children of type T; use Descendants&lt;T&gt; to search deeper.
        /// </summary>
        IEnumerable<T> Elements<T>() where T : IReadOnlyDocxContent;

        /// <summary>
        /// In the implementation shown, this throws when no child of type T exists, rather than
        /// returning null.
        /// </summary>
        T Element<T>() where T : IReadOnlyDocxContent;

        IEnumerable<IReadOnlyDocxContent> Descendants();

        IEnumerable<T> Descendants<T>() where T : IReadOnlyDocxContent;

        /// <summary>
        /// A copy of the container alone, for rebuilding it with a different set of children.
        /// </summary>
        DocxContentContainer CloneWithoutChildren();
    }

    /// <summary>
    /// A Word drawing or graphic. Read more on the quick page:
    /// /Content/Word/Drawing.md
    /// </summary>
    public interface IReadOnlyDrawing : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxDrawing.Type" />
        DrawingType Type { get; }
    }

    /// <summary>
    /// A note from the endnotes part; Type separates the separator notes from ordinary ones, and
    /// Contents holds its block content.
    /// </summary>
    public interface IReadOnlyEndnote : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxNote.Id" />
        EndnoteId Id { get; }

        /// <inheritdoc cref="DocxNote.Type" />
        NotesType Type { get; }

        /// <inheritdoc cref="DocxNote.Contents" />
        IEnumerable<IReadOnlyBlockContent> Contents { get; }
    }

    /// <summary>
    /// Contains the endnote's identifier.
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.endnotereference?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyEndnoteReference
        : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        /// <inheritdoc cref="DocxEndnoteReference.Id" />
        EndnoteId Id { get; }
    }

    /// <inheritdoc cref="DocxPart" />
    public interface IReadOnlyEndnotes : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxEndnotes.Content" />
        IEnumerable<IReadOnlyEndnote> Content { get; }

        /// <inheritdoc cref="DocxEndnotes.NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations NamespaceDeclarations { get; }
    }

    /// <summary>
    /// The special representation of control characters that were used in older
    /// word processing formats (w:fldChar).
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.fieldchar?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyFldChar : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        /// <inheritdoc cref="DocxFldChar.Type" />
        FldCharType Type { get; }

        /// <inheritdoc cref="DocxFldChar.Lock" />
        bool? Lock { get; }

        /// <inheritdoc cref="DocxFldChar.Dirty" />
        bool? Dirty { get; }

        /// <inheritdoc cref="DocxFldChar.FldData" />
        IReadOnlyXElement FldData { get; }
    }

    /// <inheritdoc cref="DocxPart" />
    public interface IReadOnlyFooter : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxFooter.Content" />
        IEnumerable<IReadOnlyBlockContent> Content { get; }

        /// <inheritdoc cref="DocxFooter.NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations NamespaceDeclarations { get; }
    }

    /// <summary>
    /// The same shape as IReadOnlyEndnote but keyed by FootnoteId, so footnote and endnote ids
    /// cannot be mixed up.
    /// </summary>
    public interface IReadOnlyFootnote : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxNote.Id" />
        FootnoteId Id { get; }

        /// <inheritdoc cref="DocxNote.Type" />
        NotesType Type { get; }

        /// <inheritdoc cref="DocxNote.Contents" />
        IEnumerable<IReadOnlyBlockContent> Contents { get; }
    }

    /// <summary>
    /// Contains the footnote's identifier.
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.footnotereference?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyFootnoteReference
        : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        /// <inheritdoc cref="DocxFootnoteReference.Id" />
        FootnoteId Id { get; }

        /// <inheritdoc cref="DocxFootnoteReference.Mark" />
        string Mark { get; }
    }

    /// <summary>
    /// Root of the footnotes part, listing every footnote, the separator notes included.
    /// </summary>
    public interface IReadOnlyFootnotes : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxFootnotes.Content" />
        IEnumerable<IReadOnlyFootnote> Content { get; }

        /// <inheritdoc cref="DocxFootnotes.NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations NamespaceDeclarations { get; }
    }

    /// <inheritdoc cref="DocxPart" />
    public interface IReadOnlyHeader : IReadOnlyDocxContentContainer
    {
        /// <inheritdoc cref="DocxHeader.Content" />
        IEnumerable<IReadOnlyBlockContent> Content { get; }

        /// <inheritdoc cref="DocxHeader.NamespaceDeclarations" />
        IReadOnlyNamespaceDeclarations NamespaceDeclarations { get; }
    }

    /// <summary>
    /// A hyperlink that points toward a bookmark or other location within the document (w:hyperlink).
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.hyperlink?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyHyperlinkAnchor
        : IReadOnlyDocxContentContainer, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxHyperlinkAnchor.BookmarkName" />
        string BookmarkName { get; }

        /// <inheritdoc cref="DocxHyperlinkAnchor.ToolTip" />
        string ToolTip { get; }
    }

    /// <summary>
    /// A hyperlink that points towards a URI or other location outside of the document (w:hyperlink).
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.hyperlink?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyHyperlinkExternal
        : IReadOnlyDocxContentContainer, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxHyperlinkExternal.Relationship" />
        ModelRelationship Relationship { get; }

        /// <inheritdoc cref="DocxHyperlinkExternal.History" />
        bool? History { get; }

        /// <inheritdoc cref="DocxHyperlinkExternal.TargetFrame" />
        string TargetFrame { get; }

        /// <inheritdoc cref="DocxHyperlinkExternal.ToolTip" />
        string ToolTip { get; }
    }

    /// <summary>
    /// Element that specifies the current field code text that defines the type of
    /// field which is to be inserted at the current location of a document (w:instrText).
    /// <see href="https://docs.microsoft.com/en-us/dotnet/api/documentformat.openxml.wordprocessing.instructiontext?view=openxml-2.8.1">
    ///     Microsoft documentation
    /// </see>
    /// </summary>
    public interface IReadOnlyInstrText
        : IReadOnlyStyledRunContent, IReadOnlyRedlineHiddenAnnotation
    {
        /// <inheritdoc cref="DocxInstructionText.Value" />
        string Value { get; }
    }

    /// <summary>
    /// Ends a move-from range; it pairs with the move-from range start that has the same
    /// MoveRangeId.
    /// </summary>
    public interface IReadOnlyMoveFromRangeEnd
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxMoveFromRangeEnd.Id" />
        MoveRangeId Id { get; }
    }

    /// <summary>
    /// Starts the range of text moved away; Id links it to its end, and Name ties the move source
    /// to its destination.
    /// </summary>
    public interface IReadOnlyMoveFromRangeStart
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxMoveFromRangeStart.Id" />
        MoveRangeId Id { get; }

        /// <inheritdoc cref="DocxMoveFromRangeStart.Author" />
        string Author { get; }

        /// <inheritdoc cref="DocxMoveFromRangeStart.Date" />
        string Date { get; }

        /// <inheritdoc cref="DocxMoveFromRangeStart.Name" />
        string Name { get; }
    }

    /// <summary>
    /// Ends a move-to range, paired by Id with the move-to range start.
    /// </summary>
    public interface IReadOnlyMoveToRangeEnd
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxMoveToRangeEnd.Id" />
        MoveRangeId Id { get; }
    }

    /// <summary>
    /// Starts the range of text moved in; Name matches the move-from range that holds the text's
    /// original place.
    /// </summary>
    public interface IReadOnlyMoveToRangeStart
        : IReadOnlyBlockContent, IReadOnlyParagraphContent
    {
        /// <inheritdoc cref="DocxMoveToRangeStart.Id" />
        MoveRangeId Id { get; }

        /// <inheritdoc cref="DocxMoveToRangeStart.Author" />
        string Author { get; }

        /// <inheritdoc cref="DocxMoveToRangeStart.Date" />
        string Date { get; }

        /// <inheritdoc cref="DocxMoveToRangeStart.Name" />
        string Name { get; }
    }
}
