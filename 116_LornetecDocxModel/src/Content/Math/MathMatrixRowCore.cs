/*
 * Wraps a MathMatrixRow, a sequence of MathArgument values, as IReadOnlyMathMatrixRow. Values are
 * read from the row's child elements by type and copied into a list. The other explicit members
 * forward parent and tree navigation to the inherited members.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathMatrixRowCore : MathMatrixRow,
                                       IReadOnlyMathMatrixRow
    {
        public MathMatrixRowCore(IEnumerable<MathArgument> values) : base(values)
        {
        }

        public MathMatrixRowCore(MathMatrixRow other) : base(other)
        {
        }

        /// <summary>
        /// Each read materializes a new list, so callers get a snapshot; cache it locally rather
        /// than reading the property inside a loop.
        /// </summary>
        IReadOnlyList<IReadOnlyMathArgument> IReadOnlyMathMatrixRow.Values => this.Elements<IReadOnlyMathArgument>().ToList();

        IReadOnlyDocxContentContainer IReadOnlyDocxContent.Parent => (IReadOnlyDocxContentContainer)Parent;

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.ElementsAfterSelf() =>
            ElementsAfterSelf().Cast<IReadOnlyDocxContent>();

        IEnumerable<IReadOnlyDocxContent> IReadOnlyDocxContent.Ancestors() => Ancestors().Cast<IReadOnlyDocxContent>();

        IEnumerable<T> IReadOnlyDocxContent.Ancestors<T>() => Ancestors().OfType<T>();

        /// <summary>
        /// First throws InvalidOperationException if no child is of type T.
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
