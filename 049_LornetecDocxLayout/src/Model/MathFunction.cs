/*
 * Math node record that carries two arguments, Name and Base, set at construction and compared by
 * value.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record MathFunction(MathArgument Name, MathArgument Base) : MathNode;
