/*
 * Typed wrapper for a bookmark id string; ToString returns the string unchanged.
 */
#nullable enable

namespace Lornetec.Docx.Model.Ids
{
    public sealed record BookmarkId(string Id)
    {
        public static BookmarkId From(string id) => new BookmarkId(id);

        public override string ToString() => Id;
    }
}
