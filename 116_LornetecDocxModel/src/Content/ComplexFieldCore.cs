/*
 * Adapts a complex field, which holds instruction content and result content, to the read-only
 * field and container interfaces. Three constructors reach the base class: one takes separate
 * instruction and content nodes, one takes plain instruction text plus paragraph content, and one
 * is a copy constructor. Each then calls CodePackedScope.ExecutingInHouse. The Content view is
 * copied into a list, while every other member forwards lazily to the base traversal.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Linq;
    using System.Collections.Generic;
    using Lornetec.Xml;
    using Lornetec.Utilities;


    internal class ComplexFieldCore
        : ComplexField
        , IReadOnlyComplexField
        , IReadOnlyDocxContentContainer
    {
        public ComplexFieldCore(
            IEnumerable<IDocxContent>? instructions,
            IEnumerable<IDocxContent>? content,
            bool? fldLock,
            bool? dirty,
            IReadOnlyXElement? fldData)
            : base(instructions, content, fldLock, dirty, fldData)
        {
            CodePackedScope.ExecutingInHouse();
        }


        /// <summary>
        /// The lock, dirty and field-data values default to null, so callers can pass only the
        /// instruction text and content.
        /// </summary>
        public ComplexFieldCore(
            string? instructionText,
            IEnumerable<IParagraphContent>? content,
            bool? fldLock = null,
            bool? dirty = null,
            IReadOnlyXElement? fldData = null)
            : base(instructionText, content, fldLock, dirty, fldData)
        {
            CodePackedScope.ExecutingInHouse();
        }


        public ComplexFieldCore(ComplexField other)
            : base(other)
        {
            CodePackedScope.ExecutingInHouse();
        }


        /// <summary>
        /// ToList takes a snapshot, so later changes to the field are not seen through it. A
        /// content item lacking the read-only container interface throws at once here rather than
        /// during later enumeration.
        /// </summary>
        IEnumerable<IReadOnlyDocxContentContainer> IReadOnlyComplexField.Content
            => this.Content.Cast<IReadOnlyDocxContentContainer>().ToList();

        IReadOnlyDocxContentContainer? IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer?)this.Parent;


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf()
            => base.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors()
            => base.Ancestors().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>()
            => base.Ancestors().OfType<T>();


        /// <summary>
        /// Throws InvalidOperationException when no direct child has type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>()
            => base.Elements().OfType<T>().First();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements()
            => base.Elements().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>()
            => base.Elements().OfType<T>();


        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants()
            => base.Descendants().Cast<IReadOnlyDocxContent>();


        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>()
            => base.Descendants().OfType<T>();
    }
}
