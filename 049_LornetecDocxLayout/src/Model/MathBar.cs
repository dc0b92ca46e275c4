/*
 * Math node record that carries a base argument and an Under flag, and compares by value.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record MathBar(bool Under, MathArgument Base) : MathNode;
