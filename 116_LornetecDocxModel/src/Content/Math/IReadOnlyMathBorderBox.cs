/*
 * Revisable math container for a border box, holding a single argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathBorderBox : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
    }
}
