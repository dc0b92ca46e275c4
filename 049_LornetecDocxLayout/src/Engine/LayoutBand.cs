/*
 * Holds a horizontal band's left edge, top and width for layout.
 */
namespace Lornetec.Docx.Layout.Engine;

internal readonly record struct LayoutBand(double X, double Y, double Width);
