/*
 * Holds one comment as an immutable record: its id, optional paragraph, durable and root ids,
 * thread status, date, author, initials and XML content. The two factories choose the shape. The
 * legacy one sets every optional id and text field to null and the status to Open, while the
 * modern one takes all three ids. With, WithIds and Clone each build a new Comment instead of
 * changing this one, and the new Comment reuses the same Content element.
 */
using Lornetec.Docx.Format.Ids;
using Lornetec.Xml;
using System;

namespace Lornetec.Docx.Format.Comments
{
    public sealed class Comment : ICloneable
    {
        public CommentId CommentId { get; }

        public ParaId? ParaId { get; }


        public DurableId? DurableId { get; }

        public DurableId? RootId { get; }

        public ThreadStatus Status { get; }
        
        public string? DateUtc { get; }

        public string? Author { get; }

        public string? Initials { get; }

        public IReadOnlyXElement Content { get; }

        private Comment(CommentId commentId, ParaId? paraId, DurableId? durableId, DurableId? rootId, ThreadStatus status, string? dateUtc, string? author, string? initials, IReadOnlyXElement content)
        {
            CommentId = commentId;
            ParaId = paraId;
            DurableId = durableId;
            RootId = rootId;
            Status = status;
            DateUtc = dateUtc;
            Author = author;
            Initials = initials;
            Content = content;
        }

        public static Comment CreateLegacyComment(CommentId commentId, IReadOnlyXElement content)
        {
            // A legacy comment has only an id and content, so it gets no thread ids, date or
            // author, and its status is fixed to Open.
            return new(commentId, null, null, null, ThreadStatus.Open, null, null, null, content);
        }

        public static Comment CreateModernComment(CommentId commentId, ParaId paraId, DurableId durableId, DurableId rootId, ThreadStatus status, string? dateUtc, string? author, string? initials, IReadOnlyXElement content)
        {
            return new(commentId, paraId, durableId, rootId, status, dateUtc, author, initials, content);
        }

        public Comment With(IReadOnlyXElement content)
        {
            return new(CommentId, ParaId, DurableId, RootId, Status, DateUtc, Author, Initials, content);
        }

        /// <summary>
        /// Only DurableId and RootId change; ParaId, status and every other field carry over
        /// unchanged.
        /// </summary>
        public Comment WithIds(DurableId durableId, DurableId rootId)
        {
            return new(CommentId, ParaId, durableId, rootId, Status, DateUtc, Author, Initials, Content);
        }

        /// <summary>
        /// The copy is shallow: the clone holds the same Content element reference as this comment.
        /// </summary>
        public object Clone()
        {
            return new Comment(CommentId, ParaId, DurableId, RootId, Status, DateUtc, Author, Initials, Content);
        }

        public override string ToString()
        {
            // RootId, status and author are left out, so two different comments can print the same
            // text.
            return $"CommentId({CommentId}, ParaId:{ParaId}, DurableId:{DurableId})";
        }

        public enum ThreadStatus
        {
            Open,
            Resolved
        }
    }
}
