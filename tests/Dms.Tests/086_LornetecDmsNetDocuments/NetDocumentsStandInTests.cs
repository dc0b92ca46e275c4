/*
 * Runs the NetDocuments resolver, version provider and loader against a NetDocumentsStandInServer
 * started in a fresh temp folder. The server holds one document with two versions. Each test
 * builds NetDocsApiV1Documents over a SignedInSession and the server's HttpClient, then checks
 * downloaded bytes, version labels or the tokens the server recorded. The failure tests show that
 * a missing token or an unknown document id surfaces as InputFileException.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetDocuments;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.NetDocuments.Api;
using Lornetec.Dms.NetDocuments.Models;
using NetDocuments.StandIn;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// NetDocuments against the stand-in REST API (stubs/NetDocuments.StandIn): pick a document by its
/// identifier, open it for comparison, list its versions and open an older one, through the real
/// resolver, version provider and loader.
/// </summary>
public sealed class NetDocumentsStandInTests : IAsyncLifetime
{
    private static readonly byte[] s_original = Encoding.UTF8.GetBytes("lease, original");
    private static readonly byte[] s_revised = Encoding.UTF8.GetBytes("lease, revised");

    private readonly string root = Path.Combine(Path.GetTempPath(), "netdocs-standin-" + Guid.NewGuid().ToString("N"));
    private NetDocumentsStandInServer server = null!;
    private HttpClient http = null!;
    private string documentId = null!;

    public async Task InitializeAsync()
    {
        server = await NetDocumentsStandInServer.StartAsync(root);
        http = server.CreateHttpClient();
        // AddDocument returns the id used in resolve strings and descriptors. Its content becomes
        // version 1, and SaveVersion adds version 2.
        documentId = server.AddDocument("Lease.docx", s_original);
        server.SaveVersion(documentId, s_revised);
    }

    public async Task DisposeAsync()
    {
        http.Dispose();
        await server.DisposeAsync();
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task PickedDocument_OpensTheChosenVersion()
    {
        var session = new SignedInSession("nd-token");
        var api = new NetDocsApiV1Documents(session, http);

        // In "NetDocuments::{id}:2" the trailing 2 selects version 2, so s_revised is expected.
        // Resolve returns a wider type, so the result is cast to NetDocsFileDescriptor.
        var picked = (NetDocsFileDescriptor)new NetDocsInputFileResolver(api, session).Resolve($"NetDocuments::{documentId}:2");
        LocalFile opened = await new NetDocsInputFileLoader(api).LoadAsync(picked, CancellationToken.None);

        Assert.Equal("Lease.docx", picked.OriginalFileName.ToString());
        Assert.Equal(s_revised, File.ReadAllBytes((string)opened.FilePath));
        Assert.All(server.ReceivedTokens, token => Assert.Equal("nd-token", token));
    }

    [Fact]
    public async Task Versions_AreListed_AndAnOlderVersionOpens()
    {
        var session = new SignedInSession("nd-token");
        var api = new NetDocsApiV1Documents(session, http);
        // Build takes file name, document id and version number; 2 marks this descriptor as the
        // latest.
        var latest = NetDocsFileDescriptor.Build(Utilities.NetStandard.Files.FileName.Parse("Lease.docx"), documentId, 2);

        var versions = new NetDocsFileVersionsProvider(api).GetVersionsDescending(latest).ToArray();

        // Version labels come back as plain integers in text, newest first.
        Assert.Equal(new[] { "2", "1" }, versions.Select(v => v.Version));
        LocalFile older = await new NetDocsInputFileLoader(api).LoadAsync(versions[1], CancellationToken.None);
        Assert.Equal(s_original, File.ReadAllBytes((string)older.FilePath));
    }

    [Fact]
    public async Task NewVersionSavedOnTheServer_IsPickedUpByRefresh()
    {
        var session = new SignedInSession("nd-token");
        var api = new NetDocsApiV1Documents(session, http);
        var loader = new NetDocsInputFileLoader(api);
        // A null version asks for the current version, so a later save on the server counts as a
        // change.
        var picked = NetDocsFileDescriptor.Build(Utilities.NetStandard.Files.FileName.Parse("Lease.docx"), documentId, null);
        LocalFile opened = await loader.LoadAsync(picked, CancellationToken.None);
        // Moves the working copy's write time ten minutes back so it is older than the version
        // saved next.
        File.SetLastWriteTimeUtc((string)opened.FilePath, DateTime.UtcNow.AddMinutes(-10));

        server.SaveVersion(documentId, Encoding.UTF8.GetBytes("lease, third"));
        // A non-null result means the loader found newer content and downloaded it.
        LocalFile refreshed = await loader.TryRefreshAsync(picked, opened, CancellationToken.None);

        Assert.NotNull(refreshed);
        Assert.Equal("lease, third", File.ReadAllText((string)refreshed.FilePath));
    }

    [Fact]
    public async Task Open_WhenSignInGivesNoToken_IsAnInputFileError()
    {
        // A session built with null gives a null AccessToken and reports no cached login.
        var api = new NetDocsApiV1Documents(new SignedInSession(null), http);
        var picked = NetDocsFileDescriptor.Build(Utilities.NetStandard.Files.FileName.Parse("Lease.docx"), documentId, 1);

        await Assert.ThrowsAsync<InputFileException>(() => new NetDocsInputFileLoader(api).LoadAsync(picked, CancellationToken.None));
        // The load fails before any request, so the server records no token.
        Assert.Empty(server.ReceivedTokens);
    }

    [Fact]
    public async Task Open_OfAMissingDocument_IsAnInputFileError()
    {
        var api = new NetDocsApiV1Documents(new SignedInSession("nd-token"), http);
        // This id was never added to the server.
        var missing = NetDocsFileDescriptor.Build(Utilities.NetStandard.Files.FileName.Parse("Gone.docx"), "4821-0000", 1);

        var error = await Assert.ThrowsAsync<InputFileException>(() => new NetDocsInputFileLoader(api).LoadAsync(missing, CancellationToken.None));
        // The loader reports a failed download with this fixed message.
        Assert.Equal("Could not download file from NetDocuments", error.Message);
    }

    /// <summary>A plain stand-in sign-in: a fixed token in the US region.</summary>
    private sealed class SignedInSession(string? token) : INetDocsSession
    {
        /// <summary>
        /// Sign-in calls do nothing, so the token stays the one passed in.
        /// </summary>
        public void Initialize() { }
        public void Login() { }
        public void ForceTokenRefresh() { }
        public NetDocumentApiRegionCode? Region => NetDocumentApiRegionCode.Us;
        /// <summary>
        /// The null-forgiving operator only silences the compiler; a session built with null
        /// returns null here.
        /// </summary>
        public string AccessToken => token!;
        public string UserName => "stand-in";
        public bool CheckIn => true;
        /// <summary>
        /// True only when a token was given.
        /// </summary>
        public bool HasCachedLogin => token is not null;
    }
}
