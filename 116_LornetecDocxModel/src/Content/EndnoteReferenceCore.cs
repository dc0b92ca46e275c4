/*
 * Adapts an endnote reference to read-only interfaces. It implements only the IReadOnlyDocxContent
 * navigation members (parent, following siblings, ancestors) and no child access, so it acts as a
 * leaf in the read-only tree. Both constructors forward to the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class EndnoteReferenceCore : EndnoteReference, IReadOnlyEndnoteReference, IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// The reference is identified solely by its endnote id, which is passed to the base class.
        /// </summary>
        public EndnoteReferenceCore(EndnoteId id) : base(id)
        {
        }

        /// <summary>
        /// Accepts any EndnoteReference and copies it through the base copy constructor.
        /// </summary>
        public EndnoteReferenceCore(EndnoteReference other) : base(other)
        {
        }

        #region IReadOnlyDocxContentContainer
        /// <summary>
        /// A null parent is returned as null; a parent of any other type throws
        /// InvalidCastException.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Filters ancestors with OfType, so ancestors that are not of type T are skipped rather
        /// than causing an error.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();
        #endregion
    }
}
