/*
 * Adapts a footnote reference run item to read-only interfaces. The constructors pass a footnote
 * id and a mark string to the base class, or copy an existing reference. It implements only
 * parent, sibling and ancestor navigation, with no child access, so it is a leaf node in the
 * read-only tree.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Notes;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class FootnoteReferenceCore : FootnoteReference, IReadOnlyFootnoteReference, IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// The id and the mark are both stored by the base constructor; this class does not check
        /// them.
        /// </summary>
        public FootnoteReferenceCore(FootnoteId id, string mark) : base(id, mark)
        {
        }

        /// <summary>
        /// Accepts any FootnoteReference and copies it through the base copy constructor.
        /// </summary>
        public FootnoteReferenceCore(FootnoteReference other) : base(other)
        {
        }

        #region IREadOnlyIRun

        /// <summary>
        /// A null parent is returned as null, while a parent of an incompatible type throws
        /// InvalidCastException.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Ancestors that are not of type T are skipped rather than causing an error.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();


        #endregion
    }
}
