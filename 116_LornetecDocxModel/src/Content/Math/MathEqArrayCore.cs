/*
 * Adapts the mutable MathEqArray to the IReadOnlyMathEqArray view by implementing each read-only
 * member explicitly and forwarding it to the inherited member, converting results to read-only
 * interfaces. The non-generic sequence members use Cast, which throws if an item lacks the
 * interface, while the generic overloads use OfType, which skips such items.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathEqArrayCore : MathEqArray,
                                     IReadOnlyMathEqArray
    {
        public MathEqArrayCore(IEnumerable<MathArgument> argument, MathElementProperties properties) :
            base(argument, properties)
        {
        }

        public MathEqArrayCore(MathEqArray other) : base(other)
        {
        }

        /// <summary>
        /// Copies the arguments into a new list on every read, so the result is a snapshot that
        /// does not follow later changes to the array.
        /// </summary>
        IReadOnlyList<IReadOnlyMathArgument> IReadOnlyMathEqArray.Arguments =>
            Arguments.Cast<IReadOnlyMathArgument>().ToList();

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException when no child element is of type T.
        /// </summary>
        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
