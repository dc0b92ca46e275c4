/*
 * Turns a document content tree into a flat sequence of change-list tokens by matching each
 * element's type and passing it to the serializer for that kind of content. SerializeChildren and
 * Serialize recurse into each other, so wrapper elements with no serializer of their own are
 * unwrapped and their children serialized in place. Every call carries the same parent token id
 * and the same ChangeListState object down the tree, which the serializers share. Element types
 * with no case are logged and produce no tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.ChangeList.Serializers;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using log4net;

namespace Lornetec.Docx.ChangeList;

internal static class RevisionTokenizer
{
    /// <summary>
    /// Used only to warn about element types that no case matches.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(RevisionTokenizer));

    /// <summary>
    /// Every child is serialized under the same parentId, and each child's tokens are joined in the
    /// element's own order.
    /// </summary>
    public static IEnumerable<Token> SerializeChildren(
        DocxContentContainer element, TokenId parentId, ChangeListState state)
    {
        // The child list is copied here, but SelectMany is deferred, so Serialize runs for each
        // child only when the caller enumerates the result.
        var items = element.Elements().ToArray();
        return items.SelectMany(e =>
            Serialize(e, parentId, state));
    }

    private static IEnumerable<Token> Serialize(
            IDocxContent content, TokenId parentId, ChangeListState state)
    {
        // Cases are tested top to bottom and the first match wins. The image cases for Pict,
        // WObject and Drawing therefore come before the IStyledRunContent case, and a non-image
        // Pict, WObject or Drawing goes on to the later cases.
        switch (content)
        {
            case AlternateContent ac:
                // Only the first choice is serialized and the other choices are ignored; First
                // throws if Choices is empty.
                return SerializeChildren(ac.Choices.First(), parentId, state);

            case CommentRangeStart commentStart:
                return CommentReferenceSerializer.HandleCommentRangeStart(commentStart, parentId, state);

            case CommentRangeEnd commentEnd:
                return CommentReferenceSerializer.HandleCommentRangeEnd(commentEnd, parentId, state);

            case CommentReference commentReference:
                return CommentReferenceSerializer.HandleCommentReference(commentReference, parentId, state);

            // contains anything
            case Paragraph p:
                return ParagraphSerializer.HandleParagraph(p, parentId, state);

            // contains anything
            case DrawingTextBoxContainer tb:
                return RunContentSerializer.HandleTextBox(tb, parentId, state);

            // contains anything
            case PictTextBoxContainer tb:
                return RunContentSerializer.HandlePictTextBox(tb, parentId, state);

            // contains anything
            case TextBoxContent tb:
                // Like ReadingDir, OMathParagraph and SmartTag below, this wrapper adds no token
                // of its own. Its children are tokenized directly under the caller's parentId.
                return SerializeChildren(tb, parentId, state);

            // A Pict matches here only when its Type is Image.
            case Pict
            {
                Type: PictType.Image
            } p:
                return ImageSerializer.HandleImage(p, parentId, state);

            case WObject { Type: WObjectType.Image } o:
                return ImageSerializer.HandleImage(o, parentId, state);

            case Drawing { Type: DrawingType.Image } d:
                return ImageSerializer.HandleImage(d, parentId, state);

            // Redline numbering contributes nothing to the token stream.
            case RedlineNumbering:
                return Enumerable.Empty<Token>();

            case IStyledRunContent runContent:
                return RunContentSerializer.HandleRunContent(runContent, parentId, state);

            // contains anything
            case HyperlinkExternal h:
                return HyperlinkSerializer.HandleHyperlinkExternal(h, parentId, state);

            // contains anything
            case HyperlinkAnchor h:
                return HyperlinkSerializer.HandleHyperlinkInternal(h, parentId, state);

            // contains anything
            case IField field:
                return FieldSerializer.HandleField(field, parentId, state);

            // contains anything
            case Sdt sdt:
                return SdtSerializer.HandleSdt(sdt, parentId, state);

            // contains anything
            case Table t:
                return TableSerializer.HandleTable(t, parentId, state);

            // contains anything
            case TableRow r:
                return TableSerializer.HandleTableRow(r, parentId, state);

            // contains anything
            case TableCell c:
                return TableSerializer.HandleTableCell(c, parentId, state);

            // contains anything
            case ReadingDir d:
                return SerializeChildren(d, parentId, state);

            // contains anything
            case OMath math:
                return MathSerializer.HandleOMath(math, parentId, state);

            // contains anything
            case OMathParagraph math:
                return SerializeChildren(math, parentId, state);

            // contains anything
            case SmartTag smartTag:
                return SerializeChildren(smartTag, parentId, state);

            // Move-from and move-to range markers each go to their own handler, with start and end
            // handled separately.
            case MoveFromRangeStart start:
                return RevisionMarkupSerializer.HandleMoveFromRangeStart(start, parentId, state);

            case MoveFromRangeEnd end:
                return RevisionMarkupSerializer.HandleMoveFromRangeEnd(end, parentId, state);

            case MoveToRangeStart start:
                return RevisionMarkupSerializer.HandleMoveToRangeStart(start, parentId, state);

            case MoveToRangeEnd end:
                return RevisionMarkupSerializer.HandleMoveToRangeEnd(end, parentId, state);

            case BookmarkStart start:
                return BookmarkSerializer.HandleBookmarkStart(start, parentId, state);

            // Only bookmark starts are handed on; ends are dropped with no token.
            case BookmarkEnd:
                return Enumerable.Empty<Token>();
        }
        // Any element reaching this point logs one warning and yields an empty sequence, so
        // unknown content is left out rather than stopping serialization.
        Log.Warn($"unhandled element in changelist: {content.GetType()}");

        return Enumerable.Empty<Token>();
    }

    /// <summary>
    /// The shading that carries <paramref name="tokenId"/>: a clear pattern with an automatic colour,
    /// so only the fill, the id's colour, shows.
    /// </summary>
    public static Lornetec.Docx.Model.Styles.Properties.Shd GetShadingElement(TokenId tokenId)
    {
        // The id's ToFill value is passed as the fill argument. Every argument except the pattern,
        // the colour and the fill is null.
        return new Lornetec.Docx.Model.Styles.Properties.Shd(Lornetec.Docx.Model.Styles.Properties.ShadingValue.Clear, "auto", null, null, null, tokenId.ToFill(), null, null, null);
    }
}
