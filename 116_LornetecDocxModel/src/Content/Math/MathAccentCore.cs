using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathAccent"/>
    internal class MathAccentCore : MathAccent, IReadOnlyMathAccent
    {
        /// <summary>
        /// Construction given all initial data for accents like hats or bars.
        /// </summary>
        /// <param name="argument">The argument which is accented.</param>
        /// <param name="properties">Additional properties of the accent element.</param>
        public MathAccentCore(MathArgument argument, MathElementProperties properties) :
            base(argument, properties) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">
        /// The math accent object published for read only viewing.
        /// </param>
        public MathAccentCore(MathAccent other) : base(other) {}

        /// <summary>
        /// Exposes the argument only through its read-only interface, so callers of
        /// IReadOnlyMathAccent cannot reach the mutable MathArgument.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathAccent.Argument => (IReadOnlyMathArgument)this.Argument;
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Cast is deferred, so a sibling without the read-only interface throws
        /// InvalidCastException during iteration, not at the call.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException when no child is of type T, so callers must be
        /// sure one exists. With several matches, the earliest in Elements order is returned.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Descendants uses Cast and throws on any descendant lacking IReadOnlyDocxContent.
        /// Descendants&lt;T&gt; uses OfType and skips them.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
