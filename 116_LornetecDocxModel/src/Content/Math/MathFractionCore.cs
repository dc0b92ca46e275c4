/*
 * Exposes a MathFraction through IReadOnlyMathFraction with explicit interface members that
 * forward to the inherited tree members. Numerator, denominator and parent are converted by direct
 * casts, so each child must implement its read-only interface, and a null value casts to null. The
 * sequence members wrap the inherited queries with Cast or OfType without copying them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathFractionCore : MathFraction,
                                      IReadOnlyMathFraction
    {
        public MathFractionCore(MathNumerator num, MathDenominator den, MathElementProperties properties) :
            base(num, den, properties)
        {
        }

        public MathFractionCore(MathFraction other) : base(other)
        {
        }

        /// <summary>
        /// Throws InvalidCastException if the stored numerator does not implement
        /// IReadOnlyMathNumerator; the denominator below follows the same rule.
        /// </summary>
        IReadOnlyMathNumerator IReadOnlyMathFraction.Numerator => (IReadOnlyMathNumerator)Numerator;
        IReadOnlyMathDenominator IReadOnlyMathFraction.Denominator => (IReadOnlyMathDenominator)Denominator;

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        T IReadOnlyDocxContentContainer.Element<T>() => Elements().OfType<T>().First();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Elements() =>
            Elements().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContentContainer.Elements<T>() => Elements().OfType<T>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContentContainer.Descendants() =>
            Descendants().Cast<IReadOnlyDocxContent>();

        /// <summary>
        /// OfType filters lazily, so items are tested only when the result is enumerated.
        /// </summary>
        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
