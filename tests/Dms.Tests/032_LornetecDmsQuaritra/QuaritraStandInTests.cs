/*
 * Runs the Quaritra client pieces against a QuaritraStandInServer started in a fresh temp folder.
 * InitializeAsync starts the server and saves two versions of one document. It then remembers a
 * token for the server's tenant and builds one REST client on the server's HttpClient. Each test
 * composes a resolver, loader, version provider or selector over these shared fields and checks
 * file bytes, version labels or the tokens the server recorded. Tests that build their own empty
 * QuaritraSessionTokenProvider check the signed-out paths. DisposeAsync disposes the client, stops
 * the server, then deletes the folder.
 */
using System;
using System.Buffers.Text;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Quaritra.Rest;
using Newtonsoft.Json.Linq;
using Quaritra.StandIn;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// Renvobex 365 (Quaritra) against the stand-in hub (stubs/Quaritra.StandIn): pick a document, open it
/// for comparison, list and open its versions, through the real REST client, resolver, loader and
/// selector. The tenant address comes from the tenant list setting, as in the product.
/// </summary>
public sealed class QuaritraStandInTests : IAsyncLifetime
{
    /// <summary>
    /// Expected contents of the two saved versions; tests compare downloaded bytes against these,
    /// and s_reviewed, saved last, is the latest version.
    /// </summary>
    private static readonly byte[] s_firstDraft = Encoding.UTF8.GetBytes("first draft of the contract");
    private static readonly byte[] s_reviewed = Encoding.UTF8.GetBytes("reviewed contract");

    /// <summary>
    /// A new GUID per test-class instance; xUnit creates one instance per test, so every test gets
    /// its own server folder.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "quaritra-standin-" + Guid.NewGuid().ToString("N"));
    private QuaritraStandInServer server = null!;
    private HttpClient http = null!;
    private QuaritraSessionTokenProvider tokens = null!;
    private QuaritraRestClient rest = null!;
    private string documentUrl = null!;
    private string siteUrl = null!;

    public async Task InitializeAsync()
    {
        // Must run first: the tenant address, the HttpClient and SaveVersion all come from the
        // started server.
        server = await QuaritraStandInServer.StartAsync(root);
        http = server.CreateHttpClient();
        // A host-only address's AbsoluteUri ends with '/', so trimming it keeps a single slash
        // before "/sites/legal".
        string tenant = server.TenantUrl.AbsoluteUri.TrimEnd('/');
        siteUrl = tenant + "/sites/legal";
        documentUrl = siteUrl + "/Shared%20Documents/contract.docx";
        // Save order sets the labels: this save becomes "1.0" and the next "2.0", as the versions
        // test asserts.
        server.SaveVersion(documentUrl, s_firstDraft, "first draft");
        server.SaveVersion(documentUrl, s_reviewed, "after review");

        tokens = new QuaritraSessionTokenProvider();
        // The token is tied to the server's tenant address and valid for an hour. The REST client
        // and the selector in the dialog tests read it from this same provider.
        tokens.Remember(new QuaritraAccessToken(server.TenantUrl, "stand-in-token", DateTimeOffset.UtcNow.AddHours(1)));
        rest = new QuaritraRestClient(tokens, http);
    }

    public async Task DisposeAsync()
    {
        http.Dispose();
        await server.DisposeAsync();
        Directory.Delete(root, true);
    }

    /// <summary>
    /// The tenant list setting in its JSON form, with one entry marked default. It is rebuilt on
    /// each read from the running server's address.
    /// </summary>
    private string TenantsJson => "[{\"url\":\"" + server.TenantUrl.AbsoluteUri.TrimEnd('/') + "\",\"isDefault\":true}]";

    [Fact]
    public async Task LinkToDocument_OpensItsLatestVersion()
    {
        // The tenant list is given as a delegate, so the resolver reads the current server address
        // rather than a fixed string.
        var resolver = new QuaritraInputResourceIdentifierResolver(() => TenantsJson, lookUpMissingDownloadUrls: true);
        // The link carries name, document URL, site and tenant, with the version slot left empty.
        QuaritraFileDescriptor picked = resolver.ResolveDescriptor(Link("contract.docx", documentUrl, siteUrl, server.TenantUrl.AbsoluteUri.TrimEnd('/')));

        var loader = new QuaritraInputFileLoader(new HttpQuaritraDownloadStrategy(http, rest));
        LocalFile opened = await loader.LoadAsync(picked, CancellationToken.None);

        // s_reviewed was saved last, so an empty version slot yields the latest version; the
        // recorded token shows the download went through the authenticated REST client.
        Assert.Equal(s_reviewed, File.ReadAllBytes((string)opened.FilePath));
        Assert.Contains("stand-in-token", server.ReceivedTokens);
    }

    [Fact]
    public async Task Versions_ListNewestFirst_AndAnOlderVersionOpens()
    {
        var resolver = new QuaritraInputResourceIdentifierResolver(() => TenantsJson, lookUpMissingDownloadUrls: true);
        QuaritraFileDescriptor picked = resolver.ResolveDescriptor(Link("contract.docx", documentUrl, siteUrl, server.TenantUrl.AbsoluteUri.TrimEnd('/')));

        // GetVersionsDescending may list lazily; ToArray fixes the sequence before indexing into
        // it.
        var versions = new QuaritraFileVersionsProvider(rest, () => null).GetVersionsDescending(picked).ToArray();

        Assert.Equal(new[] { "2.0", "1.0" }, versions.Select(v => v.Version));
        // The check-in comment is the third SaveVersion argument stored with the first version.
        Assert.Equal("first draft", versions[1].ReadField("checkinComment"));
        LocalFile older = await new QuaritraInputFileLoader(new HttpQuaritraDownloadStrategy(http, rest)).LoadAsync(versions[1], CancellationToken.None);
        Assert.Equal(s_firstDraft, File.ReadAllBytes((string)older.FilePath));
    }

    [Fact]
    public void DialogPick_IsStampedWithTheDocumentsCurrentVersion()
    {
        // A third save with no comment makes "3.0" current. The dialog result below carries no
        // version, so "3.0" can only come from the selector asking the server.
        server.SaveVersion(documentUrl, Encoding.UTF8.GetBytes("third"), null);
        var dialog = new PickingDialog(QuaritraResultMapper.MapEnvelope(JObject.FromObject(new
        {
            type = "completed",
            result = new { fileLocations = new[] { new { url = documentUrl, siteUrl, name = "contract.docx" } } },
        }), server.TenantUrl));

        var picked = new QuaritraInputFileSelector(dialog, tokens, rest).SelectFiles().Single();

        Assert.Equal("3.0", picked.Version);
        Assert.Equal("contract.docx", picked.OriginalFileName.ToString());
    }

    [Fact]
    public void DialogPick_WithoutAToken_KeepsTheDialogsVersion()
    {
        // A provider that never had a token remembered.
        var signedOut = new QuaritraSessionTokenProvider();
        var dialog = new PickingDialog(QuaritraResultMapper.MapEnvelope(JObject.FromObject(new
        {
            type = "completed",
            result = new { fileLocations = new[] { new { url = documentUrl, siteUrl, name = "contract.docx", version = "1.0" } } },
        }), server.TenantUrl));

        var picked = new QuaritraInputFileSelector(dialog, signedOut, new QuaritraRestClient(signedOut, http)).SelectFiles().Single();

        Assert.Equal("1.0", picked.Version);
        // With no token the selector keeps the dialog's "1.0", and no request carrying a token
        // reaches the server.
        Assert.Empty(server.ReceivedTokens);
    }

    [Fact]
    public void Versions_WhenNotSignedIn_FallBackToThePickedFile()
    {
        var resolver = new QuaritraInputResourceIdentifierResolver(() => TenantsJson, lookUpMissingDownloadUrls: true);
        QuaritraFileDescriptor picked = resolver.ResolveDescriptor(Link("contract.docx", documentUrl, siteUrl, server.TenantUrl.AbsoluteUri.TrimEnd('/')));
        var signedOut = new QuaritraSessionTokenProvider();

        // The REST client here shares the empty provider, so it has no token.
        var versions = new QuaritraFileVersionsProvider(new QuaritraRestClient(signedOut, http), () => null).GetVersionsDescending(picked);

        // Without a token the list is exactly the picked descriptor itself, the same instance, not
        // a copy.
        Assert.Same(picked, Assert.Single(versions));
    }

    [Fact]
    public void DialogError_IsReportedAsAnInputFileError()
    {
        // An "error" envelope; the selector must turn its message into an InputFileException.
        var dialog = new PickingDialog(QuaritraResultMapper.MapEnvelope(JObject.FromObject(new { type = "error", message = "hub refused" }), server.TenantUrl));

        var error = Assert.Throws<InputFileException>(() => new QuaritraInputFileSelector(dialog, tokens, rest).SelectFiles());

        Assert.Equal("hub refused", error.Message);
    }

    /// <summary>The product's link form: base64url parts, the version in plain text.</summary>
    private static string Link(string fileName, string url, string site, string tenant) =>
        "quaritra:" + B64(fileName) + ":" + B64(url) + ":" + B64(site) + "::" + B64(tenant);

    /// <summary>
    /// URL-safe base64 of the UTF-8 bytes, without padding. Its alphabet has no ':', so the parts
    /// never collide with the link's separators.
    /// </summary>
    private static string B64(string value) => Base64Url.EncodeToString(Encoding.UTF8.GetBytes(value));

    /// <summary>The Renvobex dialog is a browser window; here it hands back a fixed pick.</summary>
    private sealed class PickingDialog(QuaritraDialogResult result) : IQuaritraDialogClient
    {
        /// <summary>
        /// Hands back the same fixed result on every call; Save throws because no test here saves.
        /// </summary>
        public QuaritraDialogResult Open() => result;

        public QuaritraDialogResult Save(string filePath, string fileName) => throw new NotSupportedException();
    }
}
