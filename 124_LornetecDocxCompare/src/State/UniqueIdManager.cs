/*
 * Holds one id manager for each kind of numbered item: revisions, footnotes, endnotes, comments,
 * bookmarks, drawings and paragraph ids. Code that shares one instance draws each kind of id from
 * the same manager.
 */
using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format.Ids;

namespace Lornetec.Docx.Compare.State;

internal class UniqueIdManager
{
    private readonly RelationshipIdManager<RevisionId> _revisions;
    private readonly RelationshipIdManager<FootnoteId> _footnotes;
    private readonly RelationshipIdManager<EndnoteId> _endnotes;
    private readonly RelationshipIdManager<CommentId> _comments;
    private readonly RelationshipIdManager<BookmarkId> _bookmarks;
    private readonly RelationshipIdManager<DrawingId> _drawings;
    private readonly RelationshipIdManager<ParaId> _paraIds;

    public RelationshipIdManager<RevisionId> Revisions => _revisions;

    public RelationshipIdManager<FootnoteId> Footnotes => _footnotes;

    public RelationshipIdManager<EndnoteId> Endnotes => _endnotes;

    public RelationshipIdManager<CommentId> Comments => _comments;

    public RelationshipIdManager<BookmarkId> Bookmarks => _bookmarks;

    public RelationshipIdManager<DrawingId> DrawingObjects => _drawings;

    public RelationshipIdManager<ParaId> ParaIds => _paraIds;

    public UniqueIdManager()
    {
        _revisions = new RelationshipIdManager<RevisionId>(RevisionId.From);
        _footnotes = new RelationshipIdManager<FootnoteId>(FootnoteId.From);
        _endnotes = new RelationshipIdManager<EndnoteId>(EndnoteId.From);
        _comments = new RelationshipIdManager<CommentId>(CommentId.From);
        _bookmarks = new RelationshipIdManager<BookmarkId>(BookmarkId.From);
        _drawings = new RelationshipIdManager<DrawingId>(DrawingId.From);
        // Each manager gets the factory that turns a raw value into its typed id. Paragraph ids
        // alone use hexadecimal string formatting, matching how Word writes paragraph ids.
        _paraIds = new RelationshipIdManager<ParaId>(ParaId.From, "", StringIdFormat.Hexadecimal);
    }
}
