/*
 * Three join styles; Round is 0, so default(TextOutlineJoin) is Round.
 */
namespace Lornetec.Docx.Layout.Model;

internal enum TextOutlineJoin
{
    Round = 0,
    Bevel = 1,
    Miter = 2,
}
