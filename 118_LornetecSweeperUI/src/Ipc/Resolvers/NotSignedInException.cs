namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
/// Thrown by <see cref="INetdocsFileDownloader"/> when a download is attempted but the NetDocs
/// session is not signed in. The <see cref="NetdocsFileResolver"/> catches this and
/// surfaces a &quot;NetDocs is not connected&quot; per-token failure.
/// </summary>
internal sealed class NotSignedInException : Exception
{
    /// <summary>
    /// The message is the reason passed by the thrower, but the resolver reports its own fixed text
    /// instead.
    /// </summary>
    public NotSignedInException(string reason)
        : base(reason)
    {
    }
}
