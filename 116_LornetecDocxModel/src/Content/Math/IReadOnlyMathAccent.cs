/*
 * Revisable math container for an accent, holding a single argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathAccent : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
    }
}
