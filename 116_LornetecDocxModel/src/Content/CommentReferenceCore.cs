/*
 * Adapts a comment reference to the read-only interface and tags it with
 * IReadOnlyRedlineHiddenAnnotation, which declares no member implemented here. It is built from a
 * comment id or copied from an existing reference through the base copy constructor. Both
 * constructors then call CodePackedScope.ExecutingInHouse.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Docx.Model.Content.Custom;
    using Lornetec.Docx.Model.Ids;
    using Lornetec.Utilities;


    internal class CommentReferenceCore
        : CommentReference
        , IReadOnlyCommentReference
        , IReadOnlyRedlineHiddenAnnotation
    {
        public CommentReferenceCore(CommentId id)
            : base(id)
        {
            CodePackedScope.ExecutingInHouse();
        }


        public CommentReferenceCore(CommentReference other)
            : base(other)
        {
            CodePackedScope.ExecutingInHouse();
        }

        /// <summary>
        /// A null parent passes through, and a parent of another type throws InvalidCastException.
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
