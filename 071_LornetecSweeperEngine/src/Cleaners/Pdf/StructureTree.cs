/*
 * Takes a structure tree root dictionary and makes no changes to it.
 */
using Lornetec.PDF.Qpdf;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf;

internal static class StructureTree
{
    public static void CleanupStructureTree(QPdfDict structTreeRoot)
    {
    }
}
