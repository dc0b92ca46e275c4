/*
 * Presents a MathGroupChr, a single argument plus element properties, as IReadOnlyMathGroupChr.
 * Every interface member is explicit and forwards to the inherited MathGroupChr member, so the
 * read-only view reads the underlying object's current state rather than a copy.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathGroupChrCore : MathGroupChr,
                                      IReadOnlyMathGroupChr
    {
        public MathGroupChrCore(MathArgument argument, MathElementProperties properties) :
            base(argument, properties)
        {
        }

        public MathGroupChrCore(MathGroupChr other) : base(other)
        {
        }

        /// <summary>
        /// This is a cast rather than a conversion: the stored argument must itself implement
        /// IReadOnlyMathArgument.
        /// </summary>
        IReadOnlyMathArgument IReadOnlyMathGroupChr.Argument => (IReadOnlyMathArgument)Argument;

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        /// <summary>
        /// Cast is deferred, so an incompatible descendant throws only when it is reached during
        /// enumeration.
        /// </summary>
        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
