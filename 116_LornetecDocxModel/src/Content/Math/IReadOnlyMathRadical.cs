/*
 * Revisable math radical container pairing a degree part with its argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathRadical : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathDegree Degree { get; }
        IReadOnlyMathArgument Argument { get; }
    }
}
