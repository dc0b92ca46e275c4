// Stand-in for the Renvobex 365 (Quaritra) hub (the service cannot be had here). It answers the
// procedures Lornetec.Dms.Quaritra.Rest.QuaritraRestClient posts to (/api/document-versions and
// /api/document-versions/download-url) and serves version content, all from a local folder.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Logging;

namespace Quaritra.StandIn;

/// <summary>
/// A Renvobex 365 hub on https://127.0.0.1:&lt;free port&gt;. Each document, named by its document URL, is a
/// folder under the root holding one file per version ("1.0", "2.0", ...) and an optional
/// "&lt;version&gt;.comment" beside it; the highest version is the latest.
/// </summary>
public sealed class QuaritraStandInServer : IAsyncDisposable
{
    private const string ContentPath = "/__standin/content";

    private readonly WebApplication app;
    private readonly X509Certificate2 certificate;

    private QuaritraStandInServer(string rootFolder, WebApplication app, X509Certificate2 certificate)
    {
        RootFolder = rootFolder;
        this.app = app;
        this.certificate = certificate;
    }

    /// <summary>The folder the documents live in.</summary>
    public string RootFolder { get; }

    /// <summary>The hub's origin, e.g. https://127.0.0.1:54321, to be configured as the tenant URL.</summary>
    public Uri TenantUrl { get; private set; } = null!;

    /// <summary>Bearer tokens the hub has seen, in order (stand-in side, for checks).</summary>
    public List<string> ReceivedTokens { get; } = new();

    public static async Task<QuaritraStandInServer> StartAsync(string rootFolder)
    {
        Directory.CreateDirectory(rootFolder);
        var certificate = CreateCertificate();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 0, listen =>
            {
                listen.Protocols = HttpProtocols.Http1;
                listen.UseHttps(certificate);
            }));
        var app = builder.Build();
        var server = new QuaritraStandInServer(rootFolder, app, certificate);
        // Plain request delegates: each handler's IResult is written out explicitly.
        app.MapPost("/api/document-versions", async context => await (await server.ListVersionsAsync(context)).ExecuteAsync(context));
        app.MapPost("/api/document-versions/download-url", async context => await (await server.DownloadUrlAsync(context)).ExecuteAsync(context));
        app.MapGet(ContentPath, context => server.ContentAsync(context).ExecuteAsync(context));
        await app.StartAsync().ConfigureAwait(false);
        server.TenantUrl = new Uri(app.Urls.First(u => u.StartsWith("https://", StringComparison.Ordinal)).Replace("[::1]", "127.0.0.1"));
        return server;
    }

    /// <summary>
    /// An HttpClient that trusts this hub's self-signed certificate and nothing else, and only goes
    /// to the loopback address.
    /// </summary>
    public HttpClient CreateHttpClient()
    {
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (_, cert, _, _) =>
                cert is not null && cert.Thumbprint == certificate.Thumbprint,
        };
        return new HttpClient(new LoopbackOnlyHandler(handler));
    }

    /// <summary>
    /// Saves <paramref name="content"/> as the next version of the document at <paramref name="documentUrl"/>
    /// (a new document when it has none yet) and returns the version label: "1.0", then "2.0", ...
    /// </summary>
    public string SaveVersion(string documentUrl, byte[] content, string? checkinComment = null)
    {
        string folder = DocumentFolder(documentUrl);
        Directory.CreateDirectory(folder);
        int next = Versions(folder).Select(v => (int)double.Parse(v, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
        string version = next.ToString(CultureInfo.InvariantCulture) + ".0";
        File.WriteAllBytes(Path.Combine(folder, version), content);
        if (checkinComment is not null)
            File.WriteAllText(Path.Combine(folder, version + ".comment"), checkinComment);
        return version;
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
        certificate.Dispose();
    }

    private async Task<IResult> ListVersionsAsync(HttpContext context)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        JsonObject request = await ReadRequestAsync(context).ConfigureAwait(false);
        string? url = request["url"]?.GetValue<string>();
        string? folder = url is null ? null : DocumentFolder(url);
        if (folder is null || !Directory.Exists(folder)) return Results.NotFound(new { message = "No such document." });

        string[] versions = Versions(folder).ToArray();
        string latest = versions.OrderByDescending(v => double.Parse(v, CultureInfo.InvariantCulture)).First();
        var list = new JsonArray();
        foreach (string version in versions)
        {
            string path = Path.Combine(folder, version);
            string comment = File.Exists(path + ".comment") ? File.ReadAllText(path + ".comment") : string.Empty;
            list.Add(new JsonObject
            {
                ["version"] = version,
                ["isLatestVersion"] = version == latest,
                ["created"] = File.GetLastWriteTimeUtc(path).ToString("o", CultureInfo.InvariantCulture),
                ["createdBy"] = new JsonObject { ["name"] = "Stand-in User" },
                ["checkinComment"] = comment,
            });
        }

        return Results.Text(new JsonObject { ["driveItemId"] = DriveItemId(url!), ["versions"] = list }.ToJsonString(), "application/json");
    }

    private async Task<IResult> DownloadUrlAsync(HttpContext context)
    {
        if (!SignedIn(context)) return Results.Unauthorized();
        JsonObject request = await ReadRequestAsync(context).ConfigureAwait(false);
        string? url = request["url"]?.GetValue<string>();
        string? version = request["version"]?.GetValue<string>();
        if (url is null || version is null || !File.Exists(Path.Combine(DocumentFolder(url), version)))
            return Results.NotFound(new { message = "No such version." });

        string download = $"{TenantUrl.GetLeftPart(UriPartial.Authority)}{ContentPath}?url={Uri.EscapeDataString(url)}&version={Uri.EscapeDataString(version)}";
        return Results.Text(new JsonObject { ["version"] = version, ["downloadUrl"] = download }.ToJsonString(), "application/json");
    }

    private IResult ContentAsync(HttpContext context)
    {
        string? url = context.Request.Query["url"];
        string? version = context.Request.Query["version"];
        string? path = url is null || version is null ? null : Path.Combine(DocumentFolder(url), version);
        return path is not null && File.Exists(path)
            ? Results.Bytes(File.ReadAllBytes(path), "application/octet-stream")
            : Results.NotFound();
    }

    private bool SignedIn(HttpContext context)
    {
        string header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal) || header.Length <= "Bearer ".Length) return false;
        lock (ReceivedTokens) ReceivedTokens.Add(header.Substring("Bearer ".Length));
        return true;
    }

    private static async Task<JsonObject> ReadRequestAsync(HttpContext context)
    {
        using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
        string body = await reader.ReadToEndAsync().ConfigureAwait(false);
        return JsonNode.Parse(body) as JsonObject ?? new JsonObject();
    }

    private static IEnumerable<string> Versions(string folder) =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder).Select(Path.GetFileName).OfType<string>()
                .Where(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            : Enumerable.Empty<string>();

    /// <summary>One folder per document URL, named by the URL's hash so any URL maps to a safe name.</summary>
    private string DocumentFolder(string documentUrl) => Path.Combine(RootFolder, DriveItemId(documentUrl));

    private static string DriveItemId(string documentUrl) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(documentUrl.Trim()))).ToLowerInvariant()[..20];

    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
    }

    /// <summary>Refuses any request that is not for the loopback address.</summary>
    private sealed class LoopbackOnlyHandler(HttpMessageHandler inner) : DelegatingHandler(inner)
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri is null || !request.RequestUri.IsLoopback)
                throw new InvalidOperationException("The stand-in client only talks to 127.0.0.1.");
            return base.SendAsync(request, cancellationToken);
        }
    }
}
