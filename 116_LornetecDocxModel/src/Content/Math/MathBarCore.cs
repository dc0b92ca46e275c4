using System.Collections.Generic;
using System.Linq;
namespace Lornetec.Docx.Model.Content.Math
{
    /// <inheritdoc cref="IReadOnlyMathBar"/>
    internal class MathBarCore : MathBar, IReadOnlyMathBar
    {
        /// <summary>
        /// Construction given all initial data for bars over or under an argument.
        /// </summary>
        /// <param name="argument">Everything that a bar is to be rendered under or over.</param>
        /// <param name="properties">Additional properties of the bar.</param>
        public MathBarCore(MathArgument argument, MathElementProperties properties) :
            base(argument, properties) {}

        /// <summary>
        /// Alternative cloning pattern using the copy constructor of the part class.
        /// </summary>
        /// <param name="other">The math bar object published for read only viewing.</param>
        public MathBarCore(MathBar other) : base(other) {}


        /// <summary>
        /// The bar's argument is returned typed as IReadOnlyMathArgument so read-only callers
        /// cannot modify its content.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathBar.Argument => (IReadOnlyMathArgument)this.Argument;
        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)this.Parent;
        /// <summary>
        /// Cast is lazy, so an incompatible following sibling fails only during enumeration, with
        /// InvalidCastException.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            this.ElementsAfterSelf().Cast<IReadOnlyDocxContent>();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() =>
            this.Ancestors().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => this.Ancestors().OfType<T>();
        /// <summary>
        /// First throws InvalidOperationException when no direct child matches T. Only direct
        /// children are searched, not descendants.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => this.Elements().OfType<T>().First();
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            this.Elements().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => this.Elements().OfType<T>();
        /// <summary>
        /// Descendants() throws on an item lacking the read-only interface, whereas
        /// Descendants&lt;T&gt;() silently skips items not assignable to T.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            this.Descendants().Cast<IReadOnlyDocxContent>();
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() =>
            this.Descendants().OfType<T>();
    }
}
