/*
 * Revisable math container with sub and sup parts placed before a main argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathSPre : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathSub Sub { get; }
        IReadOnlyMathSup Sup { get; }
        IReadOnlyMathArgument Argument { get; }
    }
}
