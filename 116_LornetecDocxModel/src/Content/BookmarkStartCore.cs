/*
 * Adapts a bookmark start marker to the read-only bookmark-start interface. The id and optional
 * name go straight to the base constructor, after which CodePackedScope.ExecutingInHouse is
 * called. The lookups below forward to the base traversal.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Utilities;


    internal class BookmarkStartCore
        : BookmarkStart
        , IReadOnlyBookmarkStart
    {
        public BookmarkStartCore(BookmarkId id, string? name)
            : base(id, name)
        {
            CodePackedScope.ExecutingInHouse();
        }

        /// <summary>
        /// A null parent stays null, and any other parent must implement the read-only container
        /// interface or the cast throws.
        /// </summary>
        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();
    }
}
