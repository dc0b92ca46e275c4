/*
 * Holds one shared integer constant, BaseScale, fixed at 100.
 */
namespace Lornetec.PDF.PDFiumTextExtraction
{
    public static class GlobalConstants { public const int BaseScale = 100; }
}
