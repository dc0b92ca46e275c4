/*
 * Adapts MathLimLow, which pairs a base argument with a limit, to IReadOnlyMathLimLow. Argument
 * and limit are exposed by direct casts to their read-only interfaces. Navigation methods forward
 * to the inherited tree queries, using Cast where every item must convert and OfType where
 * non-matching items are dropped.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathLimLowCore : MathLimLow,
                                    IReadOnlyMathLimLow
    {
        public MathLimLowCore(MathArgument argument, MathLim lim, MathElementProperties properties) :
            base(argument, lim, properties)
        {
        }

        public MathLimLowCore(MathLimLow other) : base(other)
        {
        }

        IReadOnlyMathArgument IReadOnlyMathLimLow.Argument => (IReadOnlyMathArgument)Argument;
        /// <summary>
        /// The Lim child is cast to IReadOnlyMathLim. A MathLimCore instance satisfies this, while
        /// any other MathLim subtype without that interface would throw InvalidCastException.
        /// </summary>
        IReadOnlyMathLim IReadOnlyMathLimLow.Lim => (IReadOnlyMathLim)Lim;

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// Yields the matching ancestors in the same order that Ancestors() returns them.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
