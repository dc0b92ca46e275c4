/*
 * Three outline cap styles; Flat is 0, so the default value is Flat.
 */
namespace Lornetec.Docx.Layout.Model;

internal enum TextOutlineCap
{
    Flat = 0,
    Round = 1,
    Square = 2,
}
