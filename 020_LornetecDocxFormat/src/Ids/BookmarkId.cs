/*
 * Wraps a bookmark's w:id text as a typed id, and RelationshipId supplies its equality.
 * From(element) asserts that the attribute exists, while TryFrom returns false when the attribute
 * is missing or empty.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Format.Ids
{
    public sealed class BookmarkId : RelationshipId<BookmarkId>
    {
        private BookmarkId(string id)
            : base(id)
        {
        }

        public static BookmarkId From(string id)
        {
            return new BookmarkId(id);
        }

        public static BookmarkId From(IReadOnlyXElement e)
        {
            return From(e.Attribute(XNames.W.id).AssertNotNull().Value);
        }

        /// <summary>
        /// An empty w:id is treated the same as a missing one, so a BookmarkId built here never has
        /// empty text.
        /// </summary>
        public static bool TryFrom(IReadOnlyXElement e, [MaybeNullWhen(false)] out BookmarkId bookmarkId)
        {
            var id = e.Attribute(XNames.W.id)?.Value;
            if (string.IsNullOrEmpty(id))
            {
                bookmarkId = null;
                return false;
            }
            bookmarkId = From(id);
            return true;
        }
    }
}
