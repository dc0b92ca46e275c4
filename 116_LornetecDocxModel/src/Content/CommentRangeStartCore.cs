/*
 * Adapts the marker that opens a comment range to the read-only interface. Its constructor mirrors
 * the range-end one, taking a comment id and an optional custom-XML displacement value. All
 * lookups forward to the base traversal, and Cast throws on enumeration if a node lacks the
 * read-only interface.
 */
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Utilities;


    internal class CommentRangeStartCore
        : CommentRangeStart
        , IReadOnlyCommentRangeStart
    {
        public CommentRangeStartCore(CommentId id, DisplacedByCustomXml? displacedByCustomXml)
            : base(id, displacedByCustomXml)
        {
            CodePackedScope.ExecutingInHouse();
        }

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();
    }
}
