/*
 * Revisable math phantom container holding a single argument.
 */
namespace Lornetec.Docx.Model.Content.Math
{
    public interface IReadOnlyMathPhantomObject : IReadOnlyMathElement, IReadOnlyDocxContentContainer, IReadOnlyRevisable
    {
        IReadOnlyMathArgument Argument { get; }
    }
}
