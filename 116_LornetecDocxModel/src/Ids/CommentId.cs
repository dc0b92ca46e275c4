/*
 * Typed wrapper for a comment id string; equal strings give equal, hashable keys.
 */
#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    public sealed record CommentId(string Id)
    {
        public static CommentId From(string id) => new CommentId(id);

        public override string ToString() => Id;
    }
}
