/*
 * Change bar at horizontal position X, spanning Top to Bottom, thickness in points.
 */
namespace Lornetec.Docx.Layout.Engine;

public sealed record RevisionChangeBar(double X, double Top, double Bottom, double ThicknessPoints);
