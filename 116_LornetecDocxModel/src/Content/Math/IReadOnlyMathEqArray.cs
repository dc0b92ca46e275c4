/*
 * Revisable math equation-array container holding its arguments as an ordered, indexable list.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathEqArray : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyList<IReadOnlyMathArgument> Arguments { get; }
    }
}
