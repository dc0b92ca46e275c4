/*
 * Revisable n-ary math container with sub and sup parts plus a main argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathNArray : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathSub Sub { get; }
        IReadOnlyMathSup Sup { get; }
        IReadOnlyMathArgument Argument { get; }
    }
}
