/*
 * Adapts the marker that closes a comment range to the read-only interface, passing the comment id
 * and the optional custom-XML displacement value to the base constructor. Parent,
 * following-sibling and ancestor lookups are forwarded to the base traversal and retyped lazily.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Utilities;


    internal class CommentRangeEndCore
        : CommentRangeEnd
        , IReadOnlyCommentRangeEnd
    {
        public CommentRangeEndCore(CommentId id, DisplacedByCustomXml? displacedByCustomXml)
            : base(id, displacedByCustomXml)
        {
            CodePackedScope.ExecutingInHouse();
        }

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        /// <summary>
        /// Filters by type with OfType rather than casting, so non-matching ancestors are dropped.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();
    }
}
