/*
 * Turns a drawing Path into PDF content-stream text with one operator per line. The output opens
 * with state settings: the optional gs, the fill colour, and the stroke colour, width, cap and
 * join. Then come the m/l/c/h construction operators for each subpath and a single paint operator
 * chosen by PaintOperator. Everything is wrapped in q…Q, so these settings do not carry over to
 * content drawn afterwards.
 */
using System.Text;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Path = Lornetec.PDF.Common.Drawing.Path;

namespace Lornetec.PDF.Qpdf.Overlay;

/// <summary>
/// Builds the content-stream operators that draw a <see cref="Path"/>.
/// </summary>
public static class PdfContentPath
{
    public static string Build(Path path, string? extGStateResourceKey)
    {
        var sb = new StringBuilder();
        sb.Append('q');
        if (extGStateResourceKey != null)
            sb.Append('\n').Append(extGStateResourceKey).Append(" gs");
        if (path.Fill is { } fill)
            sb.Append('\n').Append(PdfContentFormat.Rgb(fill.Color)).Append(" rg");
        if (path.Stroke is { } stroke)
        {
            sb.Append('\n').Append(PdfContentFormat.Rgb(stroke.Color)).Append(" RG");
            sb.Append('\n').Append(PdfContentFormat.Fmt(stroke.LineWidth)).Append(" w");
            // Cap and join are written as the enums' integer values, which PDF reads as its
            // numeric cap and join styles.
            sb.Append('\n').Append((int) stroke.Cap).Append(" J");
            sb.Append('\n').Append((int) stroke.Join).Append(" j");
        }
        foreach (var subpath in path.Subpaths)
        {
            sb.Append('\n').Append(Point(subpath.Start)).Append(" m");
            foreach (var segment in subpath.Segments)
            {
                // Segment kinds other than Line and Bezier add no operator.
                switch (segment)
                {
                    case Segment.Line line:
                        sb.Append('\n').Append(Point(line.End)).Append(" l");
                        break;
                    case Segment.Bezier bezier:
                        // The c operator takes the two control points, then the endpoint; the
                        // curve starts at the current point.
                        sb.Append('\n')
                            .Append(Point(bezier.StartControlPoint)).Append(' ')
                            .Append(Point(bezier.EndControlPoint)).Append(' ')
                            .Append(Point(bezier.End)).Append(" c");
                        break;
                }
            }
            if (subpath.IsClosed)
                sb.Append('\n').Append('h');
        }
        sb.Append('\n').Append(PaintOperator(path));
        sb.Append('\n').Append('Q');
        return sb.ToString();
    }

    private static string PaintOperator(Path path)
    {
        var filled = path.Fill != null;
        var stroked = path.Stroke != null;
        // Even-odd filling is used only for FillMode.Alternate; a missing fill gives false.
        var evenOdd = path.Fill?.FillMode == FillMode.Alternate;

        // Example: fill with Alternate plus stroke gives B*. With neither fill nor stroke, n ends
        // the path without painting.
        return (filled, stroked) switch
        {
            (true, true) => evenOdd ? "B*" : "B",
            (true, false) => evenOdd ? "f*" : "f",
            (false, true) => "S",
            (false, false) => "n",
        };
    }

    private static string Point(Point point) => $"{PdfContentFormat.Fmt(point.X)} {PdfContentFormat.Fmt(point.Y)}";
}
