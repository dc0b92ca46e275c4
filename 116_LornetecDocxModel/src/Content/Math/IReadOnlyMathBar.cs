/*
 * Revisable math container for a bar, holding a single argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathBar : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
    }
}
