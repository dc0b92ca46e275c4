namespace Lornetec.Docx.Layout.Fonts;

using SkiaSharp;

/// <summary>
/// One resolved face, plus whether the caller still has to ask for a synthetic-bold fake.
/// </summary>
internal readonly record struct FaceMatch(SKTypeface Typeface, bool SynthesizeBold = false);
