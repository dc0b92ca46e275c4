/*
 * Immutable rectangle given by its X and Y position, Width and Height.
 */
namespace Lornetec.Docx.Layout.Model;

public readonly record struct LayoutRect(double X, double Y, double Width, double Height);
