/*
 * Four ascending kashida levels, from None = 0 up to High = 3.
 */
namespace Lornetec.Docx.Layout.Model;

internal enum KashidaLevel
{
    None = 0,
    Low = 1,
    Medium = 2,
    High = 3,
}
