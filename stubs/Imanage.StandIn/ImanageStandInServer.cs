// Stand-in for the iManage Work REST API (the service cannot be had here). It answers the work/api/v2
// calls Lornetec.Dms.Imanage.Rest.ImanageRestClient makes, the OAuth token endpoint and the /api
// identity call of Lornetec.Dms.Imanage.Auth.ImanageOAuthClient, from a local folder.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Imanage.StandIn;

/// <summary>
/// An iManage Work server on https://127.0.0.1:&lt;free port&gt; (the client accepts https endpoints
/// only). Its certificate is a throwaway self-signed one for 127.0.0.1, trusted for the current user
/// while the server runs and removed again when it stops. The root folder holds one folder per
/// library; each library holds one folder per iManage folder id; each of those holds one folder per
/// document number with a "name" file (the file name with extension) and one file per version
/// number ("1", "2", ...), the highest number being the latest.
/// </summary>
public sealed class ImanageStandInServer : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly HashSet<string> issuedTokens = new();
    private readonly object gate = new();
    private int nextToken;

    private readonly X509Certificate2 certificate;

    private ImanageStandInServer(string rootFolder, WebApplication app, X509Certificate2 certificate)
    {
        RootFolder = rootFolder;
        this.app = app;
        this.certificate = certificate;
    }

    public string RootFolder { get; }

    /// <summary>The stand-in's own address, e.g. https://127.0.0.1:54321.</summary>
    public Uri BaseUrl { get; private set; } = null!;

    /// <summary>Requests received as "METHOD path?query", in order (stand-in side, for checks).</summary>
    public List<string> Requests { get; } = new();

    public static async Task<ImanageStandInServer> StartAsync(string rootFolder)
    {
        Directory.CreateDirectory(rootFolder);
        X509Certificate2 certificate = CreateCertificate();
        Trust(certificate, add: true);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrelHttpsConfiguration();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)));
        var app = builder.Build();
        var server = new ImanageStandInServer(rootFolder, app, certificate);

        app.Use(async (context, next) =>
        {
            lock (server.Requests)
                server.Requests.Add($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");

            bool open = context.Request.Path.StartsWithSegments("/auth");
            if (!open && !server.IsSignedIn(context.Request))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsJsonAsync(new { error = new { code = "Unauthorized" } }).ConfigureAwait(false);
                return;
            }

            await next(context).ConfigureAwait(false);
        });

        app.MapPost("/auth/oauth2/token", server.Token);
        app.MapGet("/api", server.Identity);
        app.MapGet("/work/api/v2/libraries/{library}/folders/{folder}/children", server.FolderChildren);
        app.MapGet("/work/api/v2/document_revisions/{library}/{docId}", server.DocumentRevision);
        app.MapPost("/work/api/v2/libraries/{library}/folders/{folder}/document", server.PostDocument);
        app.MapPost("/work/api/v2/documents/{docId}/versions", server.PostVersion);

        await app.StartAsync().ConfigureAwait(false);
        server.BaseUrl = new Uri(app.Urls.First(u => u.StartsWith("https:", StringComparison.Ordinal)));
        return server;
    }

    /// <summary>Puts a document (version 1) into a folder of a library; returns its document number.</summary>
    public int AddDocument(string library, string folder, string fileName, byte[] content)
    {
        string folderPath = Path.Combine(RootFolder, library, folder);
        Directory.CreateDirectory(folderPath);
        int number = NextNumber(library);
        string documentPath = Path.Combine(folderPath, number.ToString(CultureInfo.InvariantCulture));
        Directory.CreateDirectory(documentPath);
        File.WriteAllText(Path.Combine(documentPath, "name"), fileName);
        File.WriteAllBytes(Path.Combine(documentPath, "1"), content);
        return number;
    }

    /// <summary>The version numbers a document holds, in order (stand-in side, for checks).</summary>
    public IReadOnlyList<int> Versions(string library, int number) =>
        FindDocument(library, number) is { } path ? VersionsIn(path) : Array.Empty<int>();

    /// <summary>The bytes of one version (stand-in side, for checks).</summary>
    public byte[] Content(string library, int number, int version) =>
        File.ReadAllBytes(Path.Combine(FindDocument(library, number)!, version.ToString(CultureInfo.InvariantCulture)));

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
        Trust(certificate, add: false);
        certificate.Dispose();
    }

    private static X509Certificate2 CreateCertificate()
    {
        using RSA key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1 (iManage stand-in)", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
    }

    /// <summary>Adds the certificate to (or removes it from) the current user's trusted roots.</summary>
    private static void Trust(X509Certificate2 certificate, bool add)
    {
        using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        using X509Certificate2 publicPart = X509CertificateLoader.LoadCertificate(certificate.RawData);
        if (add)
            store.Add(publicPart);
        else
            store.Remove(publicPart);
    }

    /// <summary>
    /// Unlike an OAuth 2.0 server, which stops accepting an access token once its lifetime has
    /// passed, this stub keeps accepting any token it has issued until the server stops.
    /// </summary>
    private bool IsSignedIn(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? header["Bearer ".Length..]
            : request.Headers["X-Auth-Token"].ToString();
        lock (gate)
            return issuedTokens.Contains(token);
    }

    /// <summary>
    /// Unlike an OAuth 2.0 token endpoint, this one checks no client credentials, authorization
    /// code or refresh token. Any form whose grant_type is refresh_token or authorization_code gets
    /// a fresh access token.
    /// </summary>
    private async Task<IResult> Token(HttpRequest request)
    {
        IFormCollection form = await request.ReadFormAsync().ConfigureAwait(false);
        string grant = form["grant_type"].ToString();
        if (grant is not ("refresh_token" or "authorization_code"))
            return Results.BadRequest(new { error = "unsupported_grant_type" });

        string access;
        lock (gate)
        {
            access = "standin-access-" + (++nextToken).ToString(CultureInfo.InvariantCulture);
            issuedTokens.Add(access);
        }

        string refresh = grant == "refresh_token" ? form["refresh_token"].ToString() : "standin-refresh-" + access;
        // expires_in reports 1800 seconds, but IsSignedIn never lets the token lapse.
        return Results.Json(new { access_token = access, refresh_token = refresh, expires_in = 1800, token_type = "Bearer" });
    }

    /// <summary>
    /// Always returns the same fixed user, whichever token signed the request, whereas an identity
    /// call normally describes the signed-in caller.
    /// </summary>
    private IResult Identity() =>
        Results.Json(new { data = new { user = new { id = "standin", email = "standin.user@example.test", customer_id = 1 } } });

    private IResult FolderChildren(string library, string folder)
    {
        string folderPath = Path.Combine(RootFolder, library, folder);
        if (!Directory.Exists(folderPath))
            return NotFound("folder");

        var data = new JsonArray();
        foreach (string documentPath in Directory.GetDirectories(folderPath).OrderBy(p => p, StringComparer.Ordinal))
        {
            if (int.TryParse(Path.GetFileName(documentPath), out int number) && VersionsIn(documentPath) is [.., var latest])
                data.Add(Profile(library, folder, number, latest, documentPath));
        }

        return Results.Json(new JsonObject { ["data"] = data });
    }

    private IResult DocumentRevision(HttpContext context, string library, string docId)
    {
        if (!TryParseDocId(docId, ref library, out int number, out int? version) || FindDocument(library, number) is not { } documentPath)
            return NotFound("document");

        IReadOnlyList<int> versions = VersionsIn(documentPath);
        int chosen = version ?? versions[^1];
        if (!versions.Contains(chosen))
            return NotFound("version");

        IQueryCollection query = context.Request.Query;
        string folder = Path.GetFileName(Path.GetDirectoryName(documentPath)!);

        if (query.ContainsKey("download"))
        {
            string name = File.ReadAllText(Path.Combine(documentPath, "name"));
            return Results.File(Path.Combine(documentPath, chosen.ToString(CultureInfo.InvariantCulture)), "application/octet-stream", name);
        }

        if (query["fields"] == "versions")
        {
            var list = new JsonArray();
            foreach (int v in versions)
                list.Add(Profile(library, folder, number, v, documentPath));
            return Results.Json(new JsonObject { ["data"] = new JsonObject { ["versions"] = list, ["limits"] = new JsonObject { ["can_create_version"] = true } } });
        }

        return Results.Json(new JsonObject { ["data"] = new JsonObject { ["profile"] = Profile(library, folder, number, chosen, documentPath) } });
    }

    private async Task<IResult> PostDocument(HttpRequest request, string library, string folder)
    {
        (JsonObject? profile, IFormFile? file) = await ReadUpload(request).ConfigureAwait(false);
        if (profile is null || file is null)
            return Results.BadRequest(new { error = new { code = "MissingProfileOrFile" } });

        string folderPath = Path.Combine(RootFolder, library, folder);
        if (!Directory.Exists(folderPath))
            return NotFound("folder");

        string name = $"{profile["name"]}.{profile["extension"]}";
        int number;
        lock (gate)
            number = AddDocument(library, folder, name, Array.Empty<byte>());
        string documentPath = FindDocument(library, number)!;
        await Save(file, Path.Combine(documentPath, "1")).ConfigureAwait(false);

        return Created(library, folder, number, 1, documentPath);
    }

    private async Task<IResult> PostVersion(HttpRequest request, string docId)
    {
        string library = "";
        if (!TryParseDocId(docId, ref library, out int number, out _) || FindDocument(library, number) is not { } documentPath)
            return NotFound("document");

        (JsonObject? profile, IFormFile? file) = await ReadUpload(request).ConfigureAwait(false);
        if (profile is null || file is null)
            return Results.BadRequest(new { error = new { code = "MissingProfileOrFile" } });

        int version;
        lock (gate)
        {
            version = VersionsIn(documentPath)[^1] + 1;
            File.WriteAllBytes(Path.Combine(documentPath, version.ToString(CultureInfo.InvariantCulture)), Array.Empty<byte>());
        }

        await Save(file, Path.Combine(documentPath, version.ToString(CultureInfo.InvariantCulture))).ConfigureAwait(false);
        string folder = Path.GetFileName(Path.GetDirectoryName(documentPath)!);
        return Created(library, folder, number, version, documentPath);
    }

    private IResult Created(string library, string folder, int number, int version, string documentPath) =>
        Results.Json(
            new JsonObject { ["data"] = new JsonObject { ["document"] = Profile(library, folder, number, version, documentPath) } },
            statusCode: StatusCodes.Status201Created);

    private static async Task<(JsonObject? Profile, IFormFile? File)> ReadUpload(HttpRequest request)
    {
        if (!request.HasFormContentType)
            return (null, null);

        IFormCollection form = await request.ReadFormAsync().ConfigureAwait(false);
        JsonObject? profile = null;
        if (form.TryGetValue("profile", out var text))
            profile = JsonNode.Parse(text.ToString())?["data"]?["doc_profile"] as JsonObject;
        else if (form.Files.GetFile("profile") is { } profilePart)
        {
            using var reader = new StreamReader(profilePart.OpenReadStream());
            profile = JsonNode.Parse(await reader.ReadToEndAsync().ConfigureAwait(false))?["data"]?["doc_profile"] as JsonObject;
        }

        return (profile, form.Files.GetFile("file"));
    }

    private static async Task Save(IFormFile file, string path)
    {
        await using FileStream target = File.Create(path);
        await file.CopyToAsync(target).ConfigureAwait(false);
    }

    private static JsonObject Profile(string library, string folder, int number, int version, string documentPath)
    {
        string fileName = File.ReadAllText(Path.Combine(documentPath, "name"));
        string extension = Path.GetExtension(fileName).TrimStart('.');
        string versionFile = Path.Combine(documentPath, version.ToString(CultureInfo.InvariantCulture));
        string edited = File.GetLastWriteTimeUtc(versionFile).ToString("o", CultureInfo.InvariantCulture);
        return new JsonObject
        {
            ["id"] = $"{library}!{number}.{version}",
            ["document_number"] = number,
            ["version"] = version,
            ["name"] = Path.GetFileNameWithoutExtension(fileName),
            ["extension"] = extension,
            ["type"] = extension.ToUpperInvariant() == "DOCX" ? "WORDX" : extension.ToUpperInvariant(),
            ["wstype"] = "document",
            ["database"] = library,
            ["parent_id"] = folder,
            ["edit_date"] = edited,
            ["size"] = new FileInfo(versionFile).Length,
            ["author"] = "STANDIN",
            ["author_description"] = "Stand-in User",
            ["iwl"] = $"iwl:dms=127.0.0.1&lib={library}&num={number}&ver={version}",
        };
    }

    /// <summary>"LIB!123.2", "LIB!123", "123.2" or "123"; a library in the id overrides the one given.</summary>
    private static bool TryParseDocId(string docId, ref string library, out int number, out int? version)
    {
        version = null;
        int bang = docId.LastIndexOf('!');
        if (bang >= 0)
        {
            library = docId[..bang];
            docId = docId[(bang + 1)..];
        }

        string[] parts = docId.Split('.');
        if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int v))
            version = v;
        return int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out number) && library.Length > 0;
    }

    private string? FindDocument(string library, int number)
    {
        string libraryPath = Path.Combine(RootFolder, library);
        if (!Directory.Exists(libraryPath))
            return null;

        string name = number.ToString(CultureInfo.InvariantCulture);
        return Directory.GetDirectories(libraryPath)
            .Select(folder => Path.Combine(folder, name))
            .FirstOrDefault(Directory.Exists);
    }

    private int NextNumber(string library)
    {
        string libraryPath = Path.Combine(RootFolder, library);
        int highest = Directory.Exists(libraryPath)
            ? Directory.GetDirectories(libraryPath)
                .SelectMany(Directory.GetDirectories)
                .Select(p => int.TryParse(Path.GetFileName(p), out int n) ? n : 0)
                .DefaultIfEmpty(0)
                .Max()
            : 0;
        return Math.Max(highest, 999) + 1;
    }

    private static IReadOnlyList<int> VersionsIn(string documentPath) =>
        Directory.GetFiles(documentPath)
            .Select(p => int.TryParse(Path.GetFileName(p), NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0)
            .Where(v => v > 0)
            .OrderBy(v => v)
            .ToList();

    private static IResult NotFound(string what) =>
        Results.Json(new { error = new { code = "NotFound", message = what + " not found" } }, statusCode: StatusCodes.Status404NotFound);
}
