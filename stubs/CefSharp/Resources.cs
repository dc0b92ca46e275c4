// Stand-in for CefSharp's scheme and resource handlers (the CefSharp packages are not served). The
// handlers hold what they would serve (a stream or bytes with a mime type); without Chromium only
// the stand-in's page side requests them.
using System.Collections.Concurrent;

namespace CefSharp
{
    public interface IResourceHandler : IDisposable
    {
    }

    public interface ISchemeHandlerFactory
    {
        IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
    }

    public interface IResourceRequestHandlerFactory
    {
    }

    /// <summary>A response built from a stream, with its mime type and status.</summary>
    public class ResourceHandler : IResourceHandler
    {
        public const string DefaultMimeType = "text/html";

        public ResourceHandler(string mimeType = DefaultMimeType, Stream stream = null, bool autoDisposeStream = false)
        {
            MimeType = string.IsNullOrEmpty(mimeType) ? DefaultMimeType : mimeType;
            Stream = stream;
            AutoDisposeStream = autoDisposeStream;
            StatusCode = 200;
        }

        public string MimeType { get; set; }

        public Stream Stream { get; set; }

        public bool AutoDisposeStream { get; set; }

        public int StatusCode { get; set; }

        public static ResourceHandler FromFilePath(string fileName, string mimeType = null, bool autoDisposeStream = false)
        {
            var stream = File.OpenRead(fileName);
            return new ResourceHandler(mimeType ?? Cef.GetMimeType(Path.GetExtension(fileName)), stream, autoDisposeStream);
        }

        public static ResourceHandler FromByteArray(byte[] data, string mimeType = DefaultMimeType)
        {
            return new ResourceHandler(mimeType, new MemoryStream(data, writable: false), autoDisposeStream: true);
        }

        public static ResourceHandler ForErrorMessage(string error, System.Net.HttpStatusCode statusCode)
        {
            var handler = FromByteArray(System.Text.Encoding.UTF8.GetBytes(error));
            handler.StatusCode = (int)statusCode;
            return handler;
        }

        public virtual void Dispose()
        {
            if (AutoDisposeStream)
            {
                Stream?.Dispose();
                Stream = null;
            }
        }
    }

    /// <summary>Serves fixed bytes for registered absolute URLs; one-time entries are served once.</summary>
    public class ResourceRequestHandlerFactory : IResourceRequestHandlerFactory
    {
        private sealed record Entry(byte[] Data, string MimeType, bool OneTimeUse);

        private readonly ConcurrentDictionary<string, Entry> handlers = new(StringComparer.OrdinalIgnoreCase);

        public bool RegisterHandler(string url, byte[] data, string mimeType = ResourceHandler.DefaultMimeType, bool oneTimeUse = false)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return false;
            }
            handlers[uri.AbsoluteUri] = new Entry(data, mimeType, oneTimeUse);
            return true;
        }

        public bool UnregisterHandler(string url) => handlers.TryRemove(url, out _);

        public bool HasHandlers => !handlers.IsEmpty;

        // ---- Page side (stand-in only) ----

        /// <summary>The response the page gets for <paramref name="url"/>, or null when nothing is registered.</summary>
        public ResourceHandler GetResourceHandler(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !handlers.TryGetValue(uri.AbsoluteUri, out var entry))
            {
                return null;
            }
            if (entry.OneTimeUse)
            {
                handlers.TryRemove(uri.AbsoluteUri, out _);
            }
            return ResourceHandler.FromByteArray(entry.Data, entry.MimeType);
        }
    }

    /// <summary>A request for a URL, as handed to a scheme handler factory.</summary>
    public class Request : IRequest
    {
        public Request(string url, string method = "GET")
        {
            Url = url;
            Method = method;
        }

        public string Url { get; }

        public string Method { get; }
    }
}

namespace CefSharp.SchemeHandler
{
    /// <summary>
    /// Serves files below a root folder: the URL path (under the host name, when one is given) is the
    /// relative file path, an empty path is the default page. Paths outside the root and missing files
    /// get a 404 response.
    /// </summary>
    public class FolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        private readonly string rootFolder;
        private readonly string schemeName;
        private readonly string hostName;
        private readonly string defaultPage;

        public FolderSchemeHandlerFactory(string rootFolder, string schemeName = null, string hostName = null, string defaultPage = "index.html", FileShare resourceFileShare = FileShare.Read)
        {
            this.rootFolder = Path.GetFullPath(rootFolder);
            this.schemeName = schemeName;
            this.hostName = hostName;
            this.defaultPage = defaultPage;
            if (!Directory.Exists(this.rootFolder))
            {
                throw new DirectoryNotFoundException(this.rootFolder);
            }
        }

        public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
        {
            if (this.schemeName != null && !string.Equals(schemeName, this.schemeName, StringComparison.OrdinalIgnoreCase))
            {
                return ResourceHandler.ForErrorMessage($"SchemeName {schemeName} does not match the expected SchemeName of {this.schemeName}.", System.Net.HttpStatusCode.NotFound);
            }
            var uri = new Uri(request.Url);
            if (hostName != null && !string.Equals(uri.Host, hostName, StringComparison.OrdinalIgnoreCase))
            {
                return ResourceHandler.ForErrorMessage($"HostName {uri.Host} does not match the expected HostName of {hostName}.", System.Net.HttpStatusCode.NotFound);
            }
            var relative = Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/');
            if (relative.Length == 0)
            {
                relative = defaultPage;
            }
            var root = rootFolder.EndsWith(Path.DirectorySeparatorChar) ? rootFolder : rootFolder + Path.DirectorySeparatorChar;
            var filePath = Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
            if (!filePath.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(filePath))
            {
                return ResourceHandler.ForErrorMessage($"File not found: {request.Url}", System.Net.HttpStatusCode.NotFound);
            }
            return ResourceHandler.FromFilePath(filePath, null, true);
        }
    }
}
