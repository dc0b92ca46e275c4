/*
 * Defines an immutable value record of three doubles for math layout.
 */
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// Record struct equality compares X, Ascent and Descent by value.
/// </summary>
internal readonly record struct MathExtent(double X, double Ascent, double Descent);
