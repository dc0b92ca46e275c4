using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathBox"/>
    internal class MathBoxCore : MathBox, IReadOnlyMathBox
    {
        /// <summary>
        /// Construction of a math box with additional properties.
        /// </summary>
        /// <param name="argument">The box content passed read only.</param>
        /// <param name="properties">Box arguments.</param>
        public MathBoxCore(MathArgument argument, MathElementProperties properties) :
            base(argument, properties) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">The math box object published for read only viewing.</param>
        public MathBoxCore(MathBox other) : base(other) {}


        /// <summary>
        /// Returns the box content typed read-only, so IReadOnlyMathBox callers cannot reach the
        /// mutable argument.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathBox.Argument => (IReadOnlyMathArgument)this.Argument;
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Lazy Cast checks each following sibling only when enumerated. A sibling lacking
        /// IReadOnlyDocxContent throws then.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException if no direct child is of type T. Of several
        /// matches, the first in Elements order wins.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Descendants() throws on incompatible items, while Descendants&lt;T&gt;() drops anything
        /// not assignable to T.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
