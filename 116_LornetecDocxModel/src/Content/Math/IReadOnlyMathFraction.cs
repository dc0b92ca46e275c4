/*
 * Revisable math fraction container exposing its numerator and denominator as separate parts.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathFraction : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathNumerator Numerator { get; }
        IReadOnlyMathDenominator Denominator { get; }
    }
}
