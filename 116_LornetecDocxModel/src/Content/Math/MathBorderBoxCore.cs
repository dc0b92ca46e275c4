using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathBorderBox"/>
    internal class MathBorderBoxCore : MathBorderBox, IReadOnlyMathBorderBox
    {
        /// <summary>
        /// Construction given all initial data for a content box with a border.
        /// </summary>
        /// <param name="argument">The contents of the box.</param>
        /// <param name="properties">Additional properties for the border box.</param>
        public MathBorderBoxCore(MathArgument argument, MathElementProperties properties) :
            base(argument, properties) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">
        /// The math border box object published for read only viewing.
        /// </param>
        public MathBorderBoxCore(MathBorderBox other) : base(other) {}


        /// <summary>
        /// The box contents are exposed only through the read-only argument interface, hiding the
        /// mutable MathArgument from interface callers.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathBorderBox.Argument => (IReadOnlyMathArgument)this.Argument;
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Deferred Cast means InvalidCastException surfaces during iteration if a following
        /// sibling lacks IReadOnlyDocxContent.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException when no direct child is a T. Callers unsure of a
        /// match should use Elements&lt;T&gt;() instead.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Cast fails on a descendant without the read-only interface, whereas the generic overload
        /// filters with OfType and never throws for mismatches.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
