using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathDenominator" />
    internal class MathDenominatorCore : MathDenominator, IReadOnlyMathDenominator
    {
        /// <summary>
        /// Constructor for the base argument container.
        /// </summary>
        /// <param name="content">The content the denominator is to contain.</param>
        public MathDenominatorCore(IEnumerable<IDocxContent> content) : base(content) {}

        /// <summary>
        /// Alternative cloning pattern using the argument copy constructor of the denominator class.
        /// </summary>
        /// <param name="other">
        /// The math denominator object published for read only viewing.
        /// </param>
        public MathDenominatorCore(MathDenominator other) : base(other) {}

        /// <summary>
        /// Explicit implementation returns the parent only through the read-only container
        /// interface.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Cast runs lazily, so a following sibling without IReadOnlyDocxContent throws
        /// InvalidCastException only when enumeration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException when the denominator has no direct child of type
        /// T. An empty denominator therefore always throws.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Cast fails on any descendant lacking the read-only interface. The generic overload
        /// filters with OfType and may return an empty sequence.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
