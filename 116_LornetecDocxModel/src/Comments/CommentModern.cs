/*
 * Models a modern comment as a record of its ids, thread root, status, author data and body, and
 * renders it as a w:comment element. The abstract record is the shared shape, and the internal
 * CommentModernCore is the concrete type built from parsed data.
 */
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Comments;

public abstract record CommentModern(
    CommentId CommentId,
    ParaId ParaId,
    DurableId DurableId,
    DurableId RootId,
    ThreadStatus Status,
    string Author,
    string DateUtc,
    string Initials,
    CommentContent Content) : IComment
{
    public XElement ToXElement()
    {
        // The body is rendered with no part context, and the paragraph id goes only on the last
        // w:p, so a body with no paragraph drops it.
        var childElements = Content.ToXElement(null).ToList();
        childElements.LastOrDefault(e => e.Name == XNames.W.p)
            ?.Add(new XAttribute(XNames.W14.paraId, ParaId));

        return new XElement(XNames.W.comment,
            new XAttribute(XNames.W.id, CommentId.Id),
            Conversions.ToAttributeIfNotNull(XNames.W.author, Author),
            Conversions.ToAttributeIfNotNull(XNames.W.date, DateUtc),
            Conversions.ToAttributeIfNotNull(XNames.W.initials, Initials),
            childElements.ToArray<object>());
    }

    /// <summary>
    /// The record copy keeps ids and metadata, and only the body is cloned.
    /// </summary>
    public IComment DeepClone() => this with {Content = (CommentContent) Content.Clone()};

    public override string ToString() => $"CommentId({CommentId}, ParaId:{ParaId}, DurableId:{DurableId})";
}

/// <summary>
/// Its positional parameters take the date before the author, which is the reverse of the base
/// record, so callers must pass the date first.
/// </summary>
internal record CommentModernCore(
    CommentId CommentId,
    ParaId ParaId,
    DurableId DurableId,
    DurableId RootId,
    ThreadStatus Status,
    string DateUtc,
    string Author,
    string Initials,
    CommentContent Content) : CommentModern(CommentId, ParaId, DurableId, RootId, Status, Author, DateUtc, Initials,
    Content)
{
}
