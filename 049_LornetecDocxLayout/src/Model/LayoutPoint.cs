namespace Lornetec.Docx.Layout.Model;

/// <summary>A point on the page, in points from the top-left corner.</summary>
public readonly record struct LayoutPoint(double X, double Y);
