using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathArgument"/>
    internal class MathArgumentCore : MathArgument, IReadOnlyMathArgument
    {
        /// <summary>
        /// Constructor for containing read only runs.
        /// </summary>
        /// <param name="content">The content an argument is to contain.</param>
        public MathArgumentCore(IEnumerable<IDocxContent> content) : base(content) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">
        /// The math argument object published for read only viewing.
        /// </param>
        public MathArgumentCore(MathArgument other) : base(other) {}


        /// <summary>
        /// Explicit implementation returns the parent through the read-only container interface
        /// only.
        /// </summary>
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Deferred Cast means a non read-only sibling throws InvalidCastException when iteration
        /// reaches it.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException if the argument has no child of type T. An empty
        /// argument always throws here.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        /// <summary>
        /// OfType yields only matching children in order, and an empty sequence when none match.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Cast throws on the first descendant not implementing IReadOnlyDocxContent. The generic
        /// overload below filters instead of failing.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
