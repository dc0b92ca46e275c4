namespace Lornetec.Docx.Layout.Model;

/// <summary>One positioned gradient stop; ColorHex is a resolved RRGGBB value.</summary>
internal readonly record struct GradientStop(double Position, string ColorHex, double Alpha = 1d);
