using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>The response the page is served by: its bytes, and the type they carry.</summary>
public sealed record ContentResponse(Stream Body, string Extension);

/// <summary>
///     Serves the content origin: files addressed by their hash under the content root, and cached view data.
///     <para>
///         Requests are answered off the UI thread. The cached view data is handed over read-only, in a
///         stream per response of its own - one of them cannot shift the position another is reading from.
///     </para>
/// </summary>
public sealed class ContentSchemeHandler
{
    /// <summary>
    ///     Where content is served, each file named by its SHA-256 hash. Deliberately not the
    ///     <c>avares://</c> scheme: content is kept at a non-shell origin.
    /// </summary>
    public const string ContentPrefix = "custom://bind/content/";

    private const string ViewPrefix = "custom://bind/view/";

    private const int SharingViolation = unchecked((int)0x80070020);
    private const int OpenAttempts = 10;

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ContentSchemeHandler));

    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

    private readonly ViewUrlStore _views;
    private readonly string _contentRoot;

    public ContentSchemeHandler(ViewUrlStore views, string contentRoot)
    {
        _views = views;
        _contentRoot = contentRoot;
    }

    /// <summary>
    ///     Whether a url is one the content origin serves: a content file, or a cached view's bytes.
    /// </summary>
    public static bool Owns(string url)
    {
        return url.StartsWith(ContentPrefix, StringComparison.OrdinalIgnoreCase) ||
               url.StartsWith(ViewPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    ///     Answers a file request: every outcome is a callback. A file that is missing is not a fault to
    ///     surface, so it is declined and left to the browser's own failure path.
    /// </summary>
    public void Answer(string url, Action<ContentResponse> respond, Action cancel)
    {
        try
        {
            if (Serve(url) is { } found)
            {
                respond(found);
                return;
            }

            Log.Info($"Not found: {url}");
        }
        catch (Exception ex)
        {
            Log.Warn($"Not served: {url}\n{FailureCause.Of(ex)}");
        }

        cancel();
    }

    /// <summary>
    ///     Reads a url into a response, or null when nothing of it is there. Throws only where a file is
    ///     present but not readable.
    /// </summary>
    public ContentResponse? Serve(string url)
    {
        // Query and fragment are dropped before matching: ".../content/ab12?x=1#p" is served as
        // ".../content/ab12".
        var bare = url.Split('?', '#')[0];

        if (bare.StartsWith(ViewPrefix, StringComparison.OrdinalIgnoreCase))
        {
            // The key is rebuilt on the canonical prefix, so a differently cased prefix, which
            // Owns accepts, finds the same entry.
            return _views.TryGet(ViewPrefix + bare[ViewPrefix.Length..], out var bytes)
                ? new ContentResponse(new MemoryStream(bytes, writable: false), ".json")
                : null;
        }

        if (!bare.StartsWith(ContentPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var name = bare[ContentPrefix.Length..];
        // Only a name passing this check is joined into a path; the slices below need at least
        // four characters.
        if (!Sha256Hex.IsValid(name))
        {
            return null;
        }

        // Two levels of fan-out: name "ab12cd..." is read from root/ab/12/ab12cd....
        var path = Path.Combine(_contentRoot, name[..2], name[2..4], name);
        try
        {
            var file = OpenShared(path);
            return new ContentResponse(file, ExtensionOf(file));
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            return null;
        }
    }

    /// <summary>
    ///     Opens a file alongside its writer, sharing read, write and delete, and retries a sharing violation
    ///     a few times before giving up.
    /// </summary>
    private static FileStream OpenShared(string path)
    {
        // At most ten attempts with nine 50 ms sleeps, about 450 ms of waiting; on the last
        // attempt the filter fails and the exception reaches Answer.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                // Sharing write and delete lets the writer keep writing, or replace the file,
                // while it is being served.
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            }
            catch (IOException ex) when (ex.HResult == SharingViolation && attempt < OpenAttempts)
            {
                Thread.Sleep(RetryDelay);
            }
        }
    }

    /// <summary>
    ///     The type a file carries, read from its signature because its name carries no extension.
    /// </summary>
    private static string ExtensionOf(Stream file)
    {
        Span<byte> signature = stackalloc byte[8];
        // A file shorter than eight bytes returns what it has instead of throwing.
        var read = file.ReadAtLeast(signature, signature.Length, throwOnEndOfStream: false);
        // Rewound so the response body starts at the first byte, signature included.
        file.Position = 0;
        signature = signature[..read];

        // A short or empty file cannot match a full signature and falls through to ".bin".
        if (signature.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }))
        {
            return ".png";
        }

        return signature.StartsWith("%PDF-"u8) ? ".pdf" : ".bin";
    }
}
