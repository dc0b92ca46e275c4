/*
 * Six-number text matrix; Translate gives identity with offset (x, y).
 */
namespace Lornetec.PDF.Qpdf;

public readonly record struct TextMatrix(
    double A,
    double B,
    double C,
    double D,
    double E,
    double F)
{
    public static TextMatrix Translate(double x, double y) => new(1, 0, 0, 1, x, y);
}
