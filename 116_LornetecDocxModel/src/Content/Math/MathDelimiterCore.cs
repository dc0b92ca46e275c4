using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathDelimiter"/>
    internal class MathDelimiterCore : MathDelimiter, IReadOnlyMathDelimiter
    {
        /// <summary>
        /// Construction given a main argument and beginning and ending characters.
        /// </summary>
        /// <param name="argument">The content of the delimiter.</param>
        /// <param name="properties">Additional properties like beginning and end characters.</param>
        public MathDelimiterCore(MathArgument argument,
            MathElementProperties properties) : base(argument, properties) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">
        /// The math delimiter object published for read only viewing.
        /// </param>
        public MathDelimiterCore(MathDelimiter other) : base(other) {}

        /// <summary>
        /// The delimiter's content is returned as IReadOnlyMathArgument, so interface callers
        /// cannot modify it.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathDelimiter.Argument => (IReadOnlyMathArgument)this.Arguments.First();
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Deferred Cast means an incompatible following sibling raises InvalidCastException during
        /// iteration rather than at this call.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException if no direct child matches T. Only immediate
        /// children are searched, and the earliest match is returned.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Descendants() throws on the first item lacking the read-only interface.
        /// Descendants&lt;T&gt;() instead skips items not assignable to T.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
