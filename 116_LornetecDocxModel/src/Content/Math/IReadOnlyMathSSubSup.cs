/*
 * Revisable math container giving a base argument both a subscript and a superscript part.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathSSubSup : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
        IReadOnlyMathSub Sub { get; }
        IReadOnlyMathSup Sup { get; }
    }
}
