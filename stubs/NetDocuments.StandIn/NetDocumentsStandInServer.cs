// Stand-in for the NetDocuments REST API (the service cannot be had here). It answers the v1 document
// calls Lornetec.Dms.NetDocuments.Api.NetDocsApiV1Documents makes (version list, version info,
// document info, content download) from a local folder.
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace NetDocuments.StandIn;

/// <summary>
/// A NetDocuments API on http://127.0.0.1:&lt;free port&gt;. Each document is a folder under the root named by
/// its id, holding "name" (the file name with extension) and one file per version number ("1", "2", ...);
/// the highest number is the latest.
/// </summary>
public sealed class NetDocumentsStandInServer : IAsyncDisposable
{
    private readonly WebApplication app;
    private int nextId = 4000;

    private NetDocumentsStandInServer(string rootFolder, WebApplication app)
    {
        RootFolder = rootFolder;
        this.app = app;
    }

    public string RootFolder { get; }

    /// <summary>The stand-in's own address, e.g. http://127.0.0.1:54321.</summary>
    public Uri BaseUrl { get; private set; } = null!;

    /// <summary>Bearer tokens received, in order (stand-in side, for checks).</summary>
    public List<string> ReceivedTokens { get; } = new();

    public static async Task<NetDocumentsStandInServer> StartAsync(string rootFolder)
    {
        Directory.CreateDirectory(rootFolder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
        var app = builder.Build();
        var server = new NetDocumentsStandInServer(rootFolder, app);
        app.MapGet("/v1/Document/{id}/versionList", server.VersionList);
        app.MapGet("/v1/Document/{id}/info", server.DocumentInfo);
        app.MapGet("/v1/Document/{id}/{number:int}/info", server.VersionInfo);
        app.MapGet("/v1/Document/{id}", (HttpContext c, string id) => server.Content(c, id, null));
        app.MapGet("/v1/Document/{id}/{number:int}", (HttpContext c, string id, int number) => server.Content(c, id, number));
        await app.StartAsync().ConfigureAwait(false);
        server.BaseUrl = new Uri(app.Urls.First());
        return server;
    }

    /// <summary>
    /// An HttpClient that sends every request to this stand-in, keeping its path and query: the client code
    /// builds its URLs from the NetDocuments region table, which names the real service.
    /// </summary>
    public HttpClient CreateHttpClient() => new(new ToStandInHandler(BaseUrl, new HttpClientHandler()));

    /// <summary>Stores a new document with its first version and returns its id.</summary>
    public string AddDocument(string fileName, byte[] content)
    {
        string id = "4821-" + Interlocked.Increment(ref nextId).ToString(CultureInfo.InvariantCulture);
        string folder = Path.Combine(RootFolder, id);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "name"), fileName);
        SaveVersion(id, content);
        return id;
    }

    /// <summary>Saves <paramref name="content"/> as the document's next version and returns its number.</summary>
    public int SaveVersion(string id, byte[] content)
    {
        string folder = Path.Combine(RootFolder, id);
        int number = Numbers(folder).DefaultIfEmpty(0).Max() + 1;
        File.WriteAllBytes(Path.Combine(folder, number.ToString(CultureInfo.InvariantCulture)), content);
        return number;
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
    }

    private IResult VersionList(HttpContext context, string id)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        string folder = Path.Combine(RootFolder, id);
        if (!Directory.Exists(folder)) return Results.NotFound();
        var list = new JsonArray();
        foreach (int number in Numbers(folder).OrderByDescending(n => n)) list.Add(Version(folder, number));
        return Json(new JsonObject { ["docVersions"] = list });
    }

    private IResult VersionInfo(HttpContext context, string id, int number)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        string folder = Path.Combine(RootFolder, id);
        return File.Exists(Path.Combine(folder, number.ToString(CultureInfo.InvariantCulture)))
            ? Json(Version(folder, number))
            : Results.NotFound();
    }

    private IResult DocumentInfo(HttpContext context, string id)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        string folder = Path.Combine(RootFolder, id);
        if (!Directory.Exists(folder)) return Results.NotFound();
        int latest = Numbers(folder).Max();
        string name = File.ReadAllText(Path.Combine(folder, "name"));
        string latestPath = Path.Combine(folder, latest.ToString(CultureInfo.InvariantCulture));
        // Here officialVer always equals the latest version number and modifiedBy is a fixed name,
        // whereas the real service reports whichever version is marked official and the user who
        // last changed the document.
        return Json(new JsonObject
        {
            ["standardAttributes"] = new JsonObject
            {
                ["id"] = id,
                ["name"] = Path.GetFileNameWithoutExtension(name),
                ["extension"] = Path.GetExtension(name).TrimStart('.'),
                ["latestVersionNumber"] = latest,
                ["versions"] = Numbers(folder).Count(),
                ["officialVer"] = latest,
                ["size"] = new FileInfo(latestPath).Length,
                ["created"] = File.GetCreationTimeUtc(latestPath).ToString("o", CultureInfo.InvariantCulture),
                ["modified"] = File.GetLastWriteTimeUtc(latestPath).ToString("o", CultureInfo.InvariantCulture),
                ["modifiedBy"] = "Stand-in User",
            },
            ["location"] = new JsonObject { ["account"] = "stand-in", ["cabinet"] = "Documents" },
        });
    }

    private IResult Content(HttpContext context, string id, int? number)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        string folder = Path.Combine(RootFolder, id);
        if (!Directory.Exists(folder)) return Results.NotFound();
        int chosen = number ?? Numbers(folder).Max();
        string path = Path.Combine(folder, chosen.ToString(CultureInfo.InvariantCulture));
        return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), "application/octet-stream") : Results.NotFound();
    }

    private static JsonObject Version(string folder, int number)
    {
        string path = Path.Combine(folder, number.ToString(CultureInfo.InvariantCulture));
        string name = File.ReadAllText(Path.Combine(folder, "name"));
        string modified = File.GetLastWriteTimeUtc(path).ToString("o", CultureInfo.InvariantCulture);
        // Here created is the version file's last write time and createdBy and modifiedBy are
        // fixed names, unlike the real service, which reports when and by whom each version was
        // made.
        return new JsonObject
        {
            ["number"] = number,
            ["extension"] = Path.GetExtension(name).TrimStart('.'),
            ["isLatest"] = number == Numbers(folder).Max(),
            ["created"] = modified,
            ["createdBy"] = "Stand-in User",
            ["modified"] = modified,
            ["modifiedBy"] = "Stand-in User",
            ["description"] = Path.GetFileNameWithoutExtension(name),
            ["versionLabel"] = number.ToString(CultureInfo.InvariantCulture),
        };
    }

    private static IEnumerable<int> Numbers(string folder) =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder).Select(Path.GetFileName)
                .Select(n => int.TryParse(n, NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0)
                .Where(v => v > 0)
            : Enumerable.Empty<int>();

    private bool SignedIn(HttpContext context)
    {
        string header = context.Request.Headers.Authorization.ToString();
        // Any non-empty Bearer value counts as signed in and is recorded, and the token itself is
        // never checked, whereas the real NetDocuments service rejects an invalid or expired
        // access token.
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal) || header.Length <= "Bearer ".Length) return false;
        lock (ReceivedTokens) ReceivedTokens.Add(header.Substring("Bearer ".Length));
        return true;
    }

    private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    /// <summary>Rewrites each request's scheme, host and port to the stand-in's, so nothing leaves 127.0.0.1.</summary>
    private sealed class ToStandInHandler(Uri standIn, HttpMessageHandler inner) : DelegatingHandler(inner)
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var target = new UriBuilder(request.RequestUri!) { Scheme = standIn.Scheme, Host = standIn.Host, Port = standIn.Port };
            request.RequestUri = target.Uri;
            if (!request.RequestUri.IsLoopback)
                throw new InvalidOperationException("The stand-in client only talks to 127.0.0.1.");
            return base.SendAsync(request, cancellationToken);
        }
    }
}
