/*
 * Adapts a simple field, meaning an instruction string together with its paragraph content, to
 * IReadOnlySimpleField. The constructors pass the instruction, content, lock, dirty and field data
 * values to SimpleField, or copy an existing one. The explicit interface members re-expose parent,
 * sibling, ancestor, child and descendant navigation as read-only types, with Cast for the untyped
 * overloads and OfType for the generic ones.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using JetBrains.Annotations;


namespace Lornetec.Docx.Model.Content
{
    internal class SimpleFieldCore : SimpleField, IReadOnlySimpleField 
    {
        /// <summary>
        /// The instruction text and content are annotated as non-null; the lock, dirty and field
        /// data values may be null and are passed to the base class as given.
        /// </summary>
        public SimpleFieldCore([NotNull] string instructionText, [NotNull] IEnumerable<IParagraphContent> content, bool? fldLock, bool? dirty, IReadOnlyXElement fldData) : base(instructionText, content, fldLock, dirty, fldData)
        {
        }

        /// <summary>
        /// Accepts any SimpleField and copies it through the base copy constructor.
        /// </summary>
        public SimpleFieldCore([NotNull] SimpleField other) : base(other)
        {
        }

        #region IReadOnlyContainer

        /// <summary>
        /// A null parent passes through the cast, but a parent of any other type throws
        /// InvalidCastException.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() => ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException when the field has no direct child of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() => Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() => Descendants().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Returns the matching nodes from the whole subtree, silently skipping every node that is
        /// not of type T.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();


        #endregion
    }
}
