/*
 * Math node record that carries an accent string and a base argument, and compares by value.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record MathAccent(string Accent, MathArgument Base) : MathNode;
