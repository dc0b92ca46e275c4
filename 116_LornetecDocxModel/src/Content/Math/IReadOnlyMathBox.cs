/*
 * Revisable math container for a box, holding a single argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathBox : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
    }
}
