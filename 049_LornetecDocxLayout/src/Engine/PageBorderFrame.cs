/*
 * Page border geometry: edge segments from (X0,Y0) to (X1,Y1), each with point width, hex colour
 * and style, defaulting to Single.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

public sealed record PageBorderEdgeLine(
    double X0,
    double Y0,
    double X1,
    double Y1,
    double WidthPoints,
    string ColorHex,
    TableBorderStyle Style = TableBorderStyle.Single);

public sealed record PageBorderFrame(
    IReadOnlyList<PageBorderEdgeLine> Edges,
    bool Behind);
