namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StreamExtensions
{
    /// <summary>
    /// Reads from the current position to the end of the stream; returns only once the stream
    /// ends (for a network stream, when the other side closes).
    /// </summary>
    public static byte[] ReadFully(this Stream stream)
    {
        using (var buffer = new MemoryStream())
        {
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }
}
