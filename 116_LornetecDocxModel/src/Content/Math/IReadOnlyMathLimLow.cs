/*
 * Revisable math container pairing a base argument with a lower limit part.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathLimLow : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
        IReadOnlyMathLim Lim { get; }
    }
}
