/*
 * Revisable math function container pairing a function-name part with its argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathFunc : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathFuncName FuncName { get; }
        IReadOnlyMathArgument Argument { get; }
    }
}
