/*
 * Revisable math container pairing a base argument with a subscript part.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathSSub : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
        IReadOnlyMathSub Sub { get; }
    }
}
