using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathDegree"/>
    internal class MathDegreeCore : MathDegree, IReadOnlyMathDegree
    {
        /// <summary>
        /// Constructor for the base argument container.
        /// </summary>
        /// <param name="content">The content the degree is to contain.</param>
        public MathDegreeCore(IEnumerable<IDocxContent> content) : base(content) {}

        /// <summary>
        /// Alternative cloning pattern using the argument copy constructor of the degree class.
        /// </summary>
        /// <param name="other">The math degree object published for read only viewing.</param>
        public MathDegreeCore(MathDegree other) : base(other) {}

        /// <summary>
        /// Explicit implementation exposes the parent only as a read-only container.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Cast is deferred. A following sibling that is not IReadOnlyDocxContent throws
        /// InvalidCastException once iteration reaches it.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException when the degree holds no direct child of type T,
        /// including when it is empty.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Cast throws on incompatible descendants. The generic Descendants&lt;T&gt; uses OfType
        /// and returns only matching items, possibly none.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
