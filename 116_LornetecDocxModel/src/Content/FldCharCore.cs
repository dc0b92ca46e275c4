/*
 * Adapts a field character run item to read-only interfaces. The constructors pass the field
 * character type and its optional lock, dirty and field data values to the base class, or copy an
 * existing FldChar. It exposes only the parent, sibling and ancestor navigation members, so it has
 * no child access.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    internal class FldCharCore : FldChar, IReadOnlyFldChar, IReadOnlyRedlineHiddenAnnotation
    {
        /// <summary>
        /// The lock, dirty and field data parameters default to null, so a caller can supply just
        /// the type, for example new FldCharCore(type).
        /// </summary>
        internal FldCharCore(FldCharType type, bool? fldLock = null, bool? dirty = null, IReadOnlyXElement fldData = null) : base(type, fldLock, dirty, fldData)
        {
        }

        /// <summary>
        /// Accepts any FldChar and copies it through the base copy constructor.
        /// </summary>
        internal FldCharCore(FldChar other) : base(other)
        {
        }

        #region IREadOnlyIRun

        /// <summary>
        /// If the parent is not an IReadOnlyDocxContentContainer, the explicit cast throws; a null
        /// parent is returned as null.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Unlike the Cast-based overload above it, this OfType version returns only the ancestors
        /// of type T.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();


        #endregion


    }
}
