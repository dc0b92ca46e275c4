/*
 * Revisable math matrix container exposing its rows as an ordered, indexable list.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathMatrix : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyList<IReadOnlyMathMatrixRow> Rows { get; }
    }
}
