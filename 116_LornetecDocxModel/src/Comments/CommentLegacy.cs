/*
 * Defines the legacy comment record, which Create builds as the internal CommentLegacyCore.
 * ToXElement serializes it as a single w:comment element that carries its id, its optional author,
 * date and initials, and the body content.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Comments;

public abstract record CommentLegacy(
    CommentId CommentId,
    string? Author,
    string? DateUtc,
    string? Initials,
    CommentContent Content) : IComment
{
    public static CommentLegacy Create(
        CommentId commentId,
        string? author,
        string? dateUtc,
        string? initials,
        CommentContent content) =>
        new CommentLegacyCore(commentId, author, dateUtc, initials, content);

    public Xml.XElement ToXElement() => new(
        XNames.W.comment,
        new XAttribute(XNames.W.id, CommentId.Id),
        Conversions.ToAttributeIfNotNull(XNames.W.author, Author),
        Conversions.ToAttributeIfNotNull(XNames.W.date, DateUtc),
        Conversions.ToAttributeIfNotNull(XNames.W.initials, Initials),
        Content.ToXElement(null).ToArray<object>());

    /// <summary>
    /// The with-expression keeps the runtime record type and copies the other fields; only Content
    /// gets a fresh clone.
    /// </summary>
    public IComment DeepClone() => this with { Content = (CommentContent)Content.Clone() };

    public override string ToString() => $"CommentId({CommentId})";
}

internal record CommentLegacyCore(
    CommentId CommentId,
    string? Author,
    string? DateUtc,
    string? Initials,
    CommentContent Content)
    : CommentLegacy(CommentId, Author, DateUtc, Initials, Content);
