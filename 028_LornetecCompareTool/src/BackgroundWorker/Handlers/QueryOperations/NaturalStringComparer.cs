/*
 * Compares strings in natural order through the Windows shell function, so "a2" sorts before
 * "a10". Nulls sort first, and two nulls are equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations;

public class NaturalStringComparer : IComparer<string?>
{
    [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
    private static extern int StrCmpLogicalW(string? psz1, string? psz2);

    public int Compare(string? x, string? y)
    {
        if (x == null && y == null) return 0;
        if (x == null) return -1;
        if (y == null) return 1;

        // If the native call throws, for example because shlwapi cannot be loaded, the comparison
        // falls back to ordinal case-insensitive order, where "a10" sorts before "a2".
        try
        {
            return StrCmpLogicalW(x, y);
        }
        catch
        {
            return String.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}
