using System.IO;

namespace Lornetec.Sweeper.Engine.Utils;

internal static class StreamExtensions
{
    /// <summary>
    /// Copies the stream from its current position into a new, writable memory stream positioned at
    /// zero. The source is never returned itself, even when it already is a memory stream.
    /// </summary>
    public static MemoryStream ToMemoryStream(this Stream source)
    {
        var copy = new MemoryStream();
        source.CopyTo(copy);
        copy.Position = 0;
        return copy;
    }

    /// <summary>
    /// Returns the stream itself when it can seek, otherwise a seekable copy of what is left of it.
    /// </summary>
    public static Stream AsSeekable(this Stream source)
    {
        return source.CanSeek ? source : source.ToMemoryStream();
    }
}
