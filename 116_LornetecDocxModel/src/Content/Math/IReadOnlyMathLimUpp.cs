/*
 * Revisable math container pairing a base argument with an upper limit part.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathLimUpp : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
        IReadOnlyMathLim Lim { get; }
    }
}
