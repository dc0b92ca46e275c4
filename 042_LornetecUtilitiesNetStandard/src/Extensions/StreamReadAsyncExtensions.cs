namespace Lornetec.Utilities.NetStandard.Extensions;

public static class StreamReadAsyncExtensions
{
    /// <summary>
    /// Reads the stream from its current position to the end and returns the bytes read; a missing
    /// token never cancels.
    /// </summary>
    public static async Task<byte[]> ReadFullyAsync(this Stream stream, CancellationToken? cancellationToken = null)
    {
        using (var memoryStream = new MemoryStream())
        {
            await stream.CopyToAsync(memoryStream, cancellationToken ?? CancellationToken.None).ConfigureAwait(false);
            return memoryStream.ToArray();
        }
    }
}
