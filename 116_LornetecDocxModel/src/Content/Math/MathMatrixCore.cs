/*
 * Presents a MathMatrix built from MathMatrixRow items as IReadOnlyMathMatrix. Rows are gathered
 * from the child elements by type rather than from a stored list. The remaining explicit members
 * forward parent and tree navigation to the inherited members, converted to read-only interfaces.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    internal class MathMatrixCore : MathMatrix,
                                    IReadOnlyMathMatrix
    {
        public MathMatrixCore(IEnumerable<MathMatrixRow> rows, MathElementProperties properties) :
            base(rows, properties)
        {
        }

        public MathMatrixCore(MathMatrix other) : base(other)
        {
        }

        /// <summary>
        /// Builds a new list from Elements&lt;IReadOnlyMathMatrixRow&gt;() on each read, so
        /// repeated reads allocate, and a later change to the matrix does not alter a list already
        /// returned.
        /// </summary>
        IReadOnlyList<IReadOnlyMathMatrixRow> IReadOnlyMathMatrix.Rows => this.Elements<IReadOnlyMathMatrixRow>().ToList();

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

        IEnumerable<T> IReadOnlyDocxContentContainer.Descendants<T>() => Descendants().OfType<T>();
    }
}
