/*
 * Defines the shared read surface of a comment: its id, author data and body, plus deep cloning
 * and XML output.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Comments;

public interface IComment
{
    CommentId CommentId { get; }
    string Author { get; }
    string DateUtc { get; }
    string Initials { get; }
    CommentContent Content { get; }

    IComment DeepClone();

    XElement ToXElement();
}

public enum ThreadStatus
{
    Active,
    Resolved
}
