using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Lornetec.Metafile.Parsing;

/// <summary>
/// Little-endian reads at a byte offset of a span. Callers check the range first
/// (<see cref="InRange"/>); a read past the end throws like any span index.
/// </summary>
internal static class Le
{
    public static ushort U16(ReadOnlySpan<byte> s, int o) => BinaryPrimitives.ReadUInt16LittleEndian(s.Slice(o, 2));

    public static short I16(ReadOnlySpan<byte> s, int o) => BinaryPrimitives.ReadInt16LittleEndian(s.Slice(o, 2));

    public static uint U32(ReadOnlySpan<byte> s, int o) => BinaryPrimitives.ReadUInt32LittleEndian(s.Slice(o, 4));

    public static int I32(ReadOnlySpan<byte> s, int o) => BinaryPrimitives.ReadInt32LittleEndian(s.Slice(o, 4));

    public static float F32(ReadOnlySpan<byte> s, int o) => BinaryPrimitives.ReadSingleLittleEndian(s.Slice(o, 4));

    /// <summary>
    /// Whether <paramref name="length"/> bytes from <paramref name="offset"/> lie within
    /// <paramref name="total"/> bytes. Computed in long, so large counts cannot wrap; a negative
    /// offset or length is out of range.
    /// </summary>
    public static bool InRange(long offset, long length, long total) =>
        offset >= 0 && length >= 0 && offset <= total && length <= total - offset;

    /// <summary>
    /// <paramref name="count"/> values of <typeparamref name="T"/> stored from
    /// <paramref name="offset"/>, reinterpreted in place (a little-endian host is assumed, as the
    /// record views do). A count of zero or less gives an empty span.
    /// </summary>
    public static ReadOnlySpan<T> Cast<T>(ReadOnlySpan<byte> s, int offset, int count) where T : struct =>
        count <= 0
            ? ReadOnlySpan<T>.Empty
            : MemoryMarshal.Cast<byte, T>(s.Slice(offset, checked(count * Unsafe.SizeOf<T>())));
}
