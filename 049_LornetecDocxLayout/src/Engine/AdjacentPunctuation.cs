/*
 * Declares the enums for compressing and squeezing adjacent punctuation, plus four predicates over
 * a language or code point. Each predicate returns true for every input, so a caller gets a yes
 * whatever it asks. Each predicate is marked NoInlining, so it stays a real call rather than being
 * folded into the caller.
 */
using System.Numerics;
using HarfBuzzSharp;
using SkiaSharp;
using Lornetec.Docx.Layout.Fonts;

namespace Lornetec.Docx.Layout.Engine;

internal static class AdjacentPunctuation
{
    internal enum Compression { None, TrailingHalfOfFirst, LeadingHalfOfSecond }
    private enum PunctClass { None, Opening, Closing, Middle, Stop }
    internal enum SqueezeSide : byte { None, Leading, Trailing, Split }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool HasTable(KinsokuLanguage language)
    {
        // Every KinsokuLanguage value, including unrecognised ones, is reported as having a table.
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool HasBlankHalf(int cp)
    {
        // Any int is accepted, including negative or out-of-range code points.
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool IsOpening(int cp) => true;
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool IsFullWidthMark(int cp)
    {
        return true;
    }
}
