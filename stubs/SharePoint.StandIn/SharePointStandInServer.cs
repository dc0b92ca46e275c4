// Stand-in for the SharePoint server reached through Microsoft Graph (the service cannot be had
// here). It answers the Graph v1.0 calls Lornetec.Dms.SharePoint's SharePointService makes — drive
// items, children, versions, content, createUploadSession and the upload itself — from a local folder.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Logging;

namespace SharePoint.StandIn;

/// <summary>
/// A Graph endpoint on http://127.0.0.1:&lt;free port&gt;/v1.0. Each drive is a folder under the root
/// (the folder name is the drive id); its files and sub-folders are the drive's items. Every saved
/// version of a file is kept under "&lt;drive&gt;/.versions/&lt;item id&gt;/" as "1.0", "2.0", ...; the
/// highest is the current version and is also the file's content in the drive folder.
/// </summary>
public sealed partial class SharePointStandInServer : IAsyncDisposable
{
    private const string VersionsFolder = ".versions";
    private const string DownloadPath = "/__standin/download";
    private const string UploadPath = "/__standin/upload";

    private readonly WebApplication app;
    private readonly ConcurrentDictionary<string, UploadSession> uploads = new(StringComparer.Ordinal);
    private readonly object storeLock = new();

    private SharePointStandInServer(string rootFolder, WebApplication app)
    {
        RootFolder = rootFolder;
        this.app = app;
    }

    /// <summary>The folder the drives live in.</summary>
    public string RootFolder { get; }

    /// <summary>The server's origin, e.g. http://127.0.0.1:54321.</summary>
    public Uri Origin { get; private set; } = null!;

    /// <summary>The Graph base URL to configure the client with, e.g. http://127.0.0.1:54321/v1.0.</summary>
    public string GraphBaseUrl => Origin.GetLeftPart(UriPartial.Authority) + "/v1.0";

    /// <summary>Bearer tokens the server has seen, in order (stand-in side, for checks).</summary>
    public List<string> ReceivedTokens { get; } = new();

    public static async Task<SharePointStandInServer> StartAsync(string rootFolder)
    {
        Directory.CreateDirectory(rootFolder);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.ConfigureKestrel(kestrel =>
            kestrel.Listen(IPAddress.Loopback, 0, listen => listen.Protocols = HttpProtocols.Http1));
        var app = builder.Build();
        var server = new SharePointStandInServer(rootFolder, app);
        app.Run(server.HandleAsync);
        await app.StartAsync().ConfigureAwait(false);
        server.Origin = new Uri(app.Urls.First(u => u.StartsWith("http://", StringComparison.Ordinal)));
        return server;
    }

    /// <summary>
    /// Saves <paramref name="content"/> as the next version of the file at <paramref name="path"/>
    /// ("folder/name.docx") in <paramref name="driveId"/>, creating the drive, folders and file as
    /// needed, and returns the item id.
    /// </summary>
    public string SaveVersion(string driveId, string path, byte[] content)
    {
        lock (storeLock)
        {
            string file = Path.Combine(DriveFolder(driveId), path.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            string id = ItemId(driveId, file);
            string versions = Path.Combine(DriveFolder(driveId), VersionsFolder, id);
            Directory.CreateDirectory(versions);
            int next = VersionNumbers(versions).DefaultIfEmpty(0).Max() + 1;
            File.WriteAllBytes(Path.Combine(versions, next.ToString(CultureInfo.InvariantCulture) + ".0"), content);
            File.WriteAllBytes(file, content);
            return id;
        }
    }

    /// <summary>Version labels of the file at <paramref name="path"/>, oldest first.</summary>
    public IReadOnlyList<string> Versions(string driveId, string path)
    {
        string file = Path.Combine(DriveFolder(driveId), path.Replace('/', Path.DirectorySeparatorChar));
        string versions = Path.Combine(DriveFolder(driveId), VersionsFolder, ItemId(driveId, file));
        return VersionNumbers(versions).OrderBy(n => n).Select(n => n.ToString(CultureInfo.InvariantCulture) + ".0").ToList();
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync().ConfigureAwait(false);
        await app.DisposeAsync().ConfigureAwait(false);
    }

    private async Task HandleAsync(HttpContext context)
    {
        string path = context.Request.Path.Value ?? string.Empty;
        string method = context.Request.Method;

        // Pre-authenticated transfer URLs, as Graph hands out: no bearer token needed.
        if (path.StartsWith(DownloadPath + "/", StringComparison.Ordinal) && HttpMethods.IsGet(method))
        {
            string[] parts = path.Substring(DownloadPath.Length + 1).Split('/');
            await WriteContentAsync(context, parts[0], parts[1], parts.Length > 2 ? parts[2] : null).ConfigureAwait(false);
            return;
        }
        if (path.StartsWith(UploadPath + "/", StringComparison.Ordinal) && HttpMethods.IsPut(method))
        {
            await UploadSliceAsync(context, path.Substring(UploadPath.Length + 1)).ConfigureAwait(false);
            return;
        }

        if (!path.StartsWith("/v1.0/", StringComparison.Ordinal))
        {
            await ErrorAsync(context, 404, "itemNotFound", "Unknown route.").ConfigureAwait(false);
            return;
        }
        if (!SignedIn(context))
        {
            await ErrorAsync(context, 401, "InvalidAuthenticationToken", "Access token is empty.").ConfigureAwait(false);
            return;
        }

        string route = path.Substring("/v1.0".Length);
        Match m;
        if (HttpMethods.IsPost(method) && (m = UploadSessionRoute().Match(route)).Success)
        {
            await CreateUploadSessionAsync(context, m.Groups["drive"].Value, m.Groups["parent"].Success ? m.Groups["parent"].Value : "root", m.Groups["name"].Value).ConfigureAwait(false);
            return;
        }
        // Only GET on an item, its children, its content, its versions or one version's content is
        // served, plus creating upload sessions. Every other Graph call gets 400 here, where Graph
        // would carry it out.
        if (!HttpMethods.IsGet(method) || !(m = ItemRoute().Match(route)).Success)
        {
            await ErrorAsync(context, 400, "invalidRequest", $"The stand-in does not serve {method} {route}.").ConfigureAwait(false);
            return;
        }

        string driveId = m.Groups["drive"].Value;
        string itemId = m.Groups["item"].Value;
        string? target = FindItem(driveId, itemId);
        if (target is null)
        {
            await ErrorAsync(context, 404, "itemNotFound", "The resource could not be found.").ConfigureAwait(false);
            return;
        }

        string rest = m.Groups["rest"].Value;
        switch (rest)
        {
            case "":
                await JsonAsync(context, 200, DriveItemJson(driveId, target)).ConfigureAwait(false);
                return;
            case "/children":
                var children = new JsonArray();
                if (Directory.Exists(target))
                    foreach (string entry in Entries(target))
                        children.Add(DriveItemJson(driveId, entry));
                // All children go back in one response with no @odata.nextLink, whereas Graph
                // pages the children of large folders.
                await JsonAsync(context, 200, new JsonObject { ["value"] = children }).ConfigureAwait(false);
                return;
            case "/content":
                // The bytes are sent straight back with 200. Graph answers /content with a 302
                // redirect to the item's pre-authenticated download URL.
                await WriteContentAsync(context, driveId, ItemId(driveId, target), null).ConfigureAwait(false);
                return;
            case "/versions":
                var list = new JsonArray();
                string versions = Path.Combine(DriveFolder(driveId), VersionsFolder, ItemId(driveId, target));
                // Newest first, as Graph lists them.
                foreach (int n in VersionNumbers(versions).OrderByDescending(n => n))
                {
                    string versionFile = Path.Combine(versions, n.ToString(CultureInfo.InvariantCulture) + ".0");
                    // Every version's author is the same fixed display name here. In Graph it is
                    // the user who saved that version.
                    list.Add(new JsonObject
                    {
                        ["id"] = n.ToString(CultureInfo.InvariantCulture) + ".0",
                        ["lastModifiedDateTime"] = File.GetLastWriteTimeUtc(versionFile).ToString("o", CultureInfo.InvariantCulture),
                        ["size"] = new FileInfo(versionFile).Length,
                        ["lastModifiedBy"] = new JsonObject { ["user"] = new JsonObject { ["displayName"] = "Stand-in User" } },
                    });
                }
                await JsonAsync(context, 200, new JsonObject { ["value"] = list }).ConfigureAwait(false);
                return;
        }

        var versionContent = VersionContentRoute().Match(rest);
        if (versionContent.Success)
        {
            // As with /content, the bytes come back directly with 200, where Graph answers with a
            // 302 redirect to a download URL.
            await WriteContentAsync(context, driveId, ItemId(driveId, target), versionContent.Groups["version"].Value).ConfigureAwait(false);
            return;
        }
        await ErrorAsync(context, 400, "invalidRequest", $"The stand-in does not serve GET {route}.").ConfigureAwait(false);
    }

    private async Task CreateUploadSessionAsync(HttpContext context, string driveId, string parentId, string name)
    {
        string? parent = FindItem(driveId, parentId);
        if (parent is null || !Directory.Exists(parent))
        {
            await ErrorAsync(context, 404, "itemNotFound", "The parent folder could not be found.").ConfigureAwait(false);
            return;
        }

        string body;
        using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            body = await reader.ReadToEndAsync().ConfigureAwait(false);
        string conflict = (JsonNode.Parse(string.IsNullOrWhiteSpace(body) ? "{}" : body)?["item"]?["@microsoft.graph.conflictBehavior"]?.GetValue<string>()) ?? "fail";
        string target = Path.Combine(parent, name);
        // Only "fail" is honoured. With "rename" as well as "replace", the upload overwrites the
        // existing file as its next version. Graph, given "rename", creates the item under a new
        // unique name.
        if (File.Exists(target) && conflict == "fail")
        {
            await ErrorAsync(context, 409, "nameAlreadyExists", "The specified item name already exists.").ConfigureAwait(false);
            return;
        }

        string sessionId = Guid.NewGuid().ToString("N");
        uploads[sessionId] = new UploadSession(driveId, Path.GetRelativePath(DriveFolder(driveId), target).Replace(Path.DirectorySeparatorChar, '/'));
        // The session never expires in this stub; the expirationDateTime is only reported, whereas
        // Graph discards an upload session once it has expired.
        await JsonAsync(context, 200, new JsonObject
        {
            ["uploadUrl"] = $"{Origin.GetLeftPart(UriPartial.Authority)}{UploadPath}/{sessionId}",
            ["expirationDateTime"] = DateTimeOffset.UtcNow.AddHours(1).ToString("o", CultureInfo.InvariantCulture),
            ["nextExpectedRanges"] = new JsonArray("0-"),
        }).ConfigureAwait(false);
    }

    private async Task UploadSliceAsync(HttpContext context, string sessionId)
    {
        if (!uploads.TryGetValue(sessionId, out var session))
        {
            await ErrorAsync(context, 404, "itemNotFound", "The upload session does not exist.").ConfigureAwait(false);
            return;
        }

        // "bytes <from>-<to>/<total>"
        var range = ContentRange().Match(context.Request.Headers["Content-Range"].ToString());
        if (!range.Success)
        {
            await ErrorAsync(context, 400, "invalidRange", "Content-Range is required.").ConfigureAwait(false);
            return;
        }
        long from = long.Parse(range.Groups["from"].Value, CultureInfo.InvariantCulture);
        long total = long.Parse(range.Groups["total"].Value, CultureInfo.InvariantCulture);
        using var slice = new MemoryStream();
        await context.Request.Body.CopyToAsync(slice).ConfigureAwait(false);
        lock (session)
        {
            if (from != session.Received.Length)
            {
                context.Response.StatusCode = 416;
                return;
            }
            slice.Position = 0;
            session.Received.Seek(0, SeekOrigin.End);
            slice.CopyTo(session.Received);
        }

        if (session.Received.Length < total)
        {
            await JsonAsync(context, 202, new JsonObject
            {
                ["expirationDateTime"] = DateTimeOffset.UtcNow.AddHours(1).ToString("o", CultureInfo.InvariantCulture),
                ["nextExpectedRanges"] = new JsonArray(session.Received.Length.ToString(CultureInfo.InvariantCulture) + "-"),
            }).ConfigureAwait(false);
            return;
        }

        uploads.TryRemove(sessionId, out _);
        bool existed = File.Exists(Path.Combine(DriveFolder(session.DriveId), session.Path));
        SaveVersion(session.DriveId, session.Path, session.Received.ToArray());
        string file = Path.Combine(DriveFolder(session.DriveId), session.Path.Replace('/', Path.DirectorySeparatorChar));
        await JsonAsync(context, existed ? 200 : 201, DriveItemJson(session.DriveId, file)).ConfigureAwait(false);
    }

    private async Task WriteContentAsync(HttpContext context, string driveId, string itemId, string? version)
    {
        string? target = FindItem(driveId, itemId);
        string? file = target is null || !File.Exists(target) ? null
            : version is null ? target
            : Path.Combine(DriveFolder(driveId), VersionsFolder, itemId, version);
        if (file is null || !File.Exists(file))
        {
            await ErrorAsync(context, 404, "itemNotFound", "The resource could not be found.").ConfigureAwait(false);
            return;
        }
        context.Response.StatusCode = 200;
        context.Response.ContentType = "application/octet-stream";
        await context.Response.Body.WriteAsync(await File.ReadAllBytesAsync(file).ConfigureAwait(false)).ConfigureAwait(false);
    }

    private JsonObject DriveItemJson(string driveId, string fullPath)
    {
        string id = ItemId(driveId, fullPath);
        string relative = RelativePath(driveId, fullPath);
        bool isFolder = Directory.Exists(fullPath);
        string origin = Origin.GetLeftPart(UriPartial.Authority);
        var item = new JsonObject
        {
            ["id"] = id,
            ["name"] = relative.Length == 0 ? "root" : Path.GetFileName(fullPath),
            ["webUrl"] = $"{origin}/sites/standin/{Uri.EscapeDataString(driveId)}/{string.Join('/', relative.Split('/').Select(Uri.EscapeDataString))}",
            ["createdDateTime"] = (isFolder ? Directory.GetCreationTimeUtc(fullPath) : File.GetCreationTimeUtc(fullPath)).ToString("o", CultureInfo.InvariantCulture),
            ["lastModifiedDateTime"] = (isFolder ? Directory.GetLastWriteTimeUtc(fullPath) : File.GetLastWriteTimeUtc(fullPath)).ToString("o", CultureInfo.InvariantCulture),
        };
        if (relative.Length > 0)
        {
            string parent = Path.GetDirectoryName(fullPath)!;
            item["parentReference"] = new JsonObject
            {
                ["driveId"] = driveId,
                ["driveType"] = "documentLibrary",
                ["id"] = ItemId(driveId, parent),
                ["path"] = $"/drives/{driveId}/root:" + (RelativePath(driveId, parent).Length == 0 ? string.Empty : "/" + RelativePath(driveId, parent)),
            };
        }
        else
        {
            item["root"] = new JsonObject();
            item["parentReference"] = new JsonObject { ["driveId"] = driveId, ["driveType"] = "documentLibrary" };
        }
        if (isFolder)
        {
            item["folder"] = new JsonObject { ["childCount"] = Entries(fullPath).Count() };
        }
        else
        {
            item["size"] = new FileInfo(fullPath).Length;
            // Every file is reported as application/octet-stream, whereas Graph gives the file's
            // actual MIME type.
            item["file"] = new JsonObject { ["mimeType"] = "application/octet-stream" };
            item["@microsoft.graph.downloadUrl"] = $"{origin}{DownloadPath}/{Uri.EscapeDataString(driveId)}/{id}";
        }
        return item;
    }

    private bool SignedIn(HttpContext context)
    {
        string header = context.Request.Headers.Authorization.ToString();
        // Any non-empty bearer token passes and is recorded here, whereas Graph validates the
        // token and answers 401 to one that is invalid or expired.
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal) || header.Length <= "Bearer ".Length) return false;
        lock (ReceivedTokens) ReceivedTokens.Add(header.Substring("Bearer ".Length));
        return true;
    }

    /// <summary>The item with <paramref name="itemId"/> ("root" or the drive id itself is the root folder).</summary>
    private string? FindItem(string driveId, string itemId)
    {
        string drive = DriveFolder(driveId);
        if (!Directory.Exists(drive)) return null;
        if (itemId == "root" || itemId == driveId || itemId == ItemId(driveId, drive)) return drive;
        return Directory.EnumerateFileSystemEntries(drive, "*", SearchOption.AllDirectories)
            .Where(p => !RelativePath(driveId, p).StartsWith(VersionsFolder, StringComparison.Ordinal))
            .FirstOrDefault(p => ItemId(driveId, p) == itemId);
    }

    private static IEnumerable<string> Entries(string folder) =>
        Directory.EnumerateFileSystemEntries(folder).Where(p => Path.GetFileName(p) != VersionsFolder).OrderBy(p => p, StringComparer.Ordinal);

    private string DriveFolder(string driveId) => Path.Combine(RootFolder, driveId);

    private string RelativePath(string driveId, string fullPath)
    {
        string relative = Path.GetRelativePath(DriveFolder(driveId), fullPath).Replace(Path.DirectorySeparatorChar, '/');
        return relative == "." ? string.Empty : relative;
    }

    /// <summary>A stable id per path inside the drive, so ids survive restarts of the stand-in.</summary>
    private string ItemId(string driveId, string fullPath) =>
        "SI" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(driveId + "/" + RelativePath(driveId, fullPath)))).Substring(0, 24);

    private static IEnumerable<int> VersionNumbers(string versionsFolder) =>
        Directory.Exists(versionsFolder)
            ? Directory.EnumerateFiles(versionsFolder).Select(Path.GetFileName)
                .Select(n => n is not null && n.EndsWith(".0", StringComparison.Ordinal) && int.TryParse(n[..^2], NumberStyles.None, CultureInfo.InvariantCulture, out int v) ? v : 0)
                .Where(v => v > 0)
            : Enumerable.Empty<int>();

    private static async Task JsonAsync(HttpContext context, int status, JsonObject body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(body.ToJsonString()).ConfigureAwait(false);
    }

    private static Task ErrorAsync(HttpContext context, int status, string code, string message) =>
        JsonAsync(context, status, new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } });

    // /drives/{drive}/items/{item}[/children|/content|/versions|/versions/{v}/content]; /drives/{drive}/root[...]
    [GeneratedRegex(@"^/drives/(?<drive>[^/]+)/(?:items/(?<item>[^/:]+)|(?<item>root))(?<rest>(?:/[^:]*)?)$")]
    private static partial Regex ItemRoute();

    // /drives/{drive}/items/{parent}:/{name}:/createUploadSession or /drives/{drive}/root:/{name}:/createUploadSession
    [GeneratedRegex(@"^/drives/(?<drive>[^/]+)/(?:items/(?<parent>[^/:]+)|root):/(?<name>[^:]+):/createUploadSession$")]
    private static partial Regex UploadSessionRoute();

    [GeneratedRegex(@"^/versions/(?<version>[^/]+)/content$")]
    private static partial Regex VersionContentRoute();

    [GeneratedRegex(@"^bytes (?<from>\d+)-(?<to>\d+)/(?<total>\d+)$")]
    private static partial Regex ContentRange();

    private sealed class UploadSession(string driveId, string path)
    {
        public string DriveId { get; } = driveId;
        public string Path { get; } = path;
        public MemoryStream Received { get; } = new();
    }
}
