using System;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>VML coordinate-pair parsing primitives.</summary>
internal static class VmlCoords
{
    /// <summary>Parses a VML <c>coordorigin</c> value; a single number gives (x, 0).</summary>
    public static (double X, double Y)? VmlCoordOrigin(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string[] parts = value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        double dx;
        double dy;
        // A lone number gives (x, 0); anything else has to be a valid pair, otherwise the origin
        // is null.
        if (parts.Length == 1 && VmlCss.Number(parts[0]) is { } singleX)
        {
            dx = singleX;
            dy = 0d;
        }
        else if (VmlPair(value) is { } pair)
        {
            dx = pair.X;
            dy = pair.Y;
        }
        else
        {
            return null;
        }

        return (dx, dy);
    }
    /// <summary>Parses a two-valued numeric VML pair ("1215,2160"); null when either
    /// value is not a number.</summary>
    public static (double X, double Y)? VmlPair(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Empty entries are kept, so "5," has two parts and then fails on the empty second number.
        string[] parts = value.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length != 2)
        {
            return null;
        }

        double? a = VmlCss.Number(parts[0]);
        double? b = VmlCss.Number(parts[1]);
        // Numbers with units are accepted and the unit is ignored, so "10pt,20" gives (10, 20).
        return a is null || b is null ? null : (a.Value, b.Value);
    }

    /// <summary>Two-valued length pair ("0,0" / "144pt,432.25pt") resolved to points; a
    /// unit-less number is points.</summary>
    public static (double X, double Y)? VmlPairLengths(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        string[] parts = value.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length != 2)
        {
            return null;
        }

        // The unit-less form is accepted here, so "144,432.25" gives the same points as
        // "144pt,432.25pt".
        double? a = VmlCss.LengthToPoints(parts[0]);
        double? b = VmlCss.LengthToPoints(parts[1]);
        return a is not null && b is not null ? (a.Value, b.Value) : null;
    }
}
