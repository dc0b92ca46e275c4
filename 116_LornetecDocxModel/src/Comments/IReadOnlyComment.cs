/*
 * Read-only views of a comment's id, author, date text, initials and content, with cloning and XML
 * output; the modern variant adds paragraph, durable and root ids and a thread status.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Comments
{
    public interface IReadOnlyComment
    {
        CommentId CommentId { get; }

        string Author { get; }

        string DateUtc { get; }

        string Initials { get; }

        IReadOnlyCommentContent Content { get; }

        IComment DeepClone();

        XElement ToXElement();
    }

    public interface IReadOnlyCommentModern : IReadOnlyComment
    {
        ParaId ParaId { get; }

        DurableId DurableId { get; }

        DurableId RootId { get; }

        ThreadStatus Status { get; }
    }
}
