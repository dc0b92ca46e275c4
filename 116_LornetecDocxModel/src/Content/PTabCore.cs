/*
 * Wraps the PTab content type so it can also be handed out through IReadOnlyPTab. The constructors
 * forward to the base class, and the explicit interface members re-expose the base tree navigation
 * as read-only views.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    internal class PTabCore : PTab,
                              IReadOnlyPTab
    {
        #region Internal constructors

        internal PTabCore(PTabAlignment alignment, PTabRelativeTo relativeTo, PTabLeader leader)
            : base(alignment, relativeTo, leader)
        {
        }

        internal PTabCore(PTab other) : base(other)
        {
        }

        #endregion

        #region IReadOnlyDocxContent Public implementation
        /// <summary>
        /// A null parent stays null, but a parent that does not implement
        /// IReadOnlyDocxContentContainer throws InvalidCastException when this is read.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();
        #endregion
    }
}
