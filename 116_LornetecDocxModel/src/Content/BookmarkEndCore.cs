/*
 * Adapts a bookmark end marker, built from its id only, to the read-only bookmark-end interface.
 * It has no container members, only parent, following-sibling and ancestor lookups, each forwarded
 * to the base class.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Utilities;


    internal class BookmarkEndCore
        : BookmarkEnd
        , IReadOnlyBookmarkEnd
    {
        public BookmarkEndCore(BookmarkId id)
            : base(id)
        {
            CodePackedScope.ExecutingInHouse();
        }

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        /// <summary>
        /// Ancestors of other types are skipped rather than rejected.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();
    }
}
