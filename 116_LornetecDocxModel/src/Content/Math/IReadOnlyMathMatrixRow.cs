/*
 * Revisable math matrix row exposing its cell arguments as an ordered, indexable list.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathMatrixRow : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyList<IReadOnlyMathArgument> Values { get; }
    }
}
