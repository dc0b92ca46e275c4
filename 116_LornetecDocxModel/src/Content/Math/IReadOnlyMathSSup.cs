/*
 * Revisable math container pairing a base argument with a superscript part.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathSSup : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
        IReadOnlyMathSup Sup { get; }
    }
}
