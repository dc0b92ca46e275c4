using System.Runtime.InteropServices;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Model;

/// <summary>A POINTL: two signed 32-bit coordinates (MS-WMF §2.2.2.15).</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct PointL(int X, int Y)
{
    public const int Size = 8;

    public static PointL Read(ReadOnlySpan<byte> s, int o) => new(Le.I32(s, o), Le.I32(s, o + 4));
}

/// <summary>A POINTS: two signed 16-bit coordinates (MS-WMF §2.2.2.16).</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct PointS(short X, short Y)
{
    public const int Size = 4;

    public static PointS Read(ReadOnlySpan<byte> s, int o) => new(Le.I16(s, o), Le.I16(s, o + 2));
}

/// <summary>A SIZEL: a signed 32-bit extent, horizontal then vertical (MS-WMF §2.2.2.22).</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct SizeL(int Cx, int Cy)
{
    public const int Size = 8;

    public static SizeL Read(ReadOnlySpan<byte> s, int o) => new(Le.I32(s, o), Le.I32(s, o + 4));
}

/// <summary>A RECTL: left, top, right, bottom, inclusive-exclusive as GDI reads them (MS-WMF §2.2.2.19).</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct RectL(int Left, int Top, int Right, int Bottom)
{
    public const int Size = 16;

    public int Width => Right - Left;
    public int Height => Bottom - Top;

    public static RectL Read(ReadOnlySpan<byte> s, int o) =>
        new(Le.I32(s, o), Le.I32(s, o + 4), Le.I32(s, o + 8), Le.I32(s, o + 12));
}
