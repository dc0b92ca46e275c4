/*
 * Before each fact, an ImanageStandInServer starts in a fresh temp directory with one
 * Contract.docx in the STANDIN library, folder F100. The in-memory token store gets a refresh
 * token for the active server URL and the config's client id, and an ImanageService is built with
 * the folder-picking tools. The facts then connect silently, pick, download, upload a new version
 * or list versions. They check both the service's answers and the server's recorded versions,
 * contents and request count. After each fact the service is disposed, then the server, and the
 * directory is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Imanage.StandIn;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Rest;
using Lornetec.Dms.Imanage.Sessions;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;
using Directory = System.IO.Directory;

namespace Lornetec.Dms.Tests;

/// <summary>
/// The iManage flow against the stand-in server: the client reaches it through the endpoint
/// setting, signs in with a stored refresh token, picks a document, opens it for comparison and
/// saves a result back as a new version.
/// </summary>
public sealed class ImanageStandInTests : IAsyncLifetime
{
    private const string Library = "STANDIN";
    private const string Folder = "F100";

    /// <summary>
    /// xUnit makes a new instance per fact, and the GUID ("N" format, no hyphens) gives each one
    /// its own directory.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "imanage-standin-" + Guid.NewGuid().ToString("N"));
    private readonly byte[] original = "original contract text"u8.ToArray();
    private ImanageStandInServer server = null!;
    private MemoryImanageTokenStore tokens = null!;
    private ImanageService service = null!;
    /// <summary>
    /// The number the server assigned in AddDocument, compared against what the picker and upload
    /// report.
    /// </summary>
    private int documentNumber;

    public async Task InitializeAsync()
    {
        // IAsyncLifetime runs this before each fact, so every fact starts with one fresh document
        // at version 1.
        server = await ImanageStandInServer.StartAsync(root);
        documentNumber = server.AddDocument(Library, Folder, "Contract.docx", original);

        var config = new DefaultImanageConfig();
        var endpoints = new DefaultImanageEndpointProvider(new MemoryImanageEndpointStore(server.BaseUrl));
        var oauth = new ImanageOAuthClient();
        tokens = new MemoryImanageTokenStore();
        // The token is saved under the active server URL the endpoint provider reports and the
        // config's client id, the same pair the tests use again when removing it.
        tokens.SaveRefreshToken(endpoints.GetActiveServerUrl(), config.ClientId, "standin-refresh");
        // The token manager shares this store and OAuth client with the session factory, so the
        // service's silent sign-in reads the token saved above.
        var tokenManager = new ImanageTokenManager(tokens, oauth);

        // The picker gets the name without its extension, because it matches listing names exactly
        // and appends "docx" itself.
        service = new ImanageService(
            config,
            endpoints,
            new InMemoryLibraryEndpointResolver(),
            new ImanageSessionFactory(oauth, tokenManager),
            new ImanageRestClient(),
            tokenManager,
            new[] { new FolderPickingDialogTools(Library, Folder, "Contract", "docx") });
    }

    public async Task DisposeAsync()
    {
        // The server is stopped before its root directory is deleted.
        service.Dispose();
        await server.DisposeAsync();
        Directory.Delete(root, recursive: true);
    }

    [Fact]
    public async Task PickOpenAndSaveBackAsNewVersion()
    {
        Assert.True(service.TryConnectSilent() is ImanageSuccess, "silent sign-in with the stored refresh token");
        Assert.Equal("standin.user@example.test", service.UserIdentity);

        // Pick the document in the (stand-in) picker.
        var picked = Assert.IsType<ImanageSuccess<ImanageFileDescriptor>>(service.SelectFile());
        ImanageFileDescriptor document = picked.Result;
        Assert.Equal(documentNumber, document.DocumentNumber);
        // A freshly added document is at version 1.
        Assert.Equal(1, document.VersionNumber);

        // Open it for comparison: the loader downloads it to a local file.
        var local = await new ImanageInputFileLoader(service).LoadAsync(document, CancellationToken.None);
        // The loader's local file must hold the server's bytes exactly.
        Assert.Equal(original, await File.ReadAllBytesAsync((string)local.FilePath));

        // Save a comparison result back as a new version of the picked document.
        string result = Path.Combine(root, "Contract redline.docx");
        byte[] redline = "redline of the contract"u8.ToArray();
        await File.WriteAllBytesAsync(result, redline);

        // The picked document's ResourcePath names the document and its version, which the
        // new-version upload needs.
        var saved = service.UploadFileVersionSilent(document.ResourcePath, new FilePath(result), new FileName("Contract redline.docx"));

        var created = Assert.IsType<ImanageSuccess<ImanageSimplifiedDocument>>(saved);
        // The new id follows the same "LIBRARY!number.version" form the picker parses, here with
        // version 2.
        Assert.Equal($"{Library}!{documentNumber}.2", created.Result.Id);
        Assert.Equal(new[] { 1, 2 }, server.Versions(Library, documentNumber));
        Assert.Equal(redline, server.Content(Library, documentNumber, 2));
        // Version 1 keeps the original bytes, so the upload added a version instead of
        // overwriting.
        Assert.Equal(original, server.Content(Library, documentNumber, 1));
    }

    [Fact]
    public void VersionListShowsTheNewVersionAndThatMoreMayBeAdded()
    {
        Assert.True(service.TryConnectSilent() is ImanageSuccess);
        var document = ((ImanageSuccess<ImanageFileDescriptor>)service.SelectFile()).Result;

        var versions = service.GetVersionInfo(document);

        var success = Assert.IsType<ImanageSuccess<ImanageVersionInfo[]>>(versions);
        Assert.Equal(new[] { 1 }, success.Result.Select(v => v.Version));
        // Besides the version list, a successful response reports whether a new version may be
        // uploaded.
        Assert.True(success.CanUploadNewVersion);
    }

    [Fact]
    public void WithoutAStoredSignInTheServiceStaysDisconnected()
    {
        // This removes the token saved in InitializeAsync, building the same URL and client id key
        // the same way.
        tokens.RemoveRefreshToken(new DefaultImanageEndpointProvider(new MemoryImanageEndpointStore(server.BaseUrl)).GetActiveServerUrl(), new DefaultImanageConfig().ClientId);

        var response = service.TryConnectSilent();

        Assert.IsAssignableFrom<ImanageFailure>(response);
        Assert.False(service.Connected);
        // While disconnected, a picker request fails too.
        Assert.IsAssignableFrom<ImanageFailure>(service.SelectFile());
    }

    [Fact]
    public void NewVersionOfAnIdentifierWithoutVersionIsRefusedBeforeAnyCall()
    {
        Assert.True(service.TryConnectSilent() is ImanageSuccess);
        // The request count is taken after connecting, so the later equality shows the refused
        // upload made no HTTP call.
        int before = server.Requests.Count;

        // The identifier ends at the document number with no ".version" suffix. The upload refuses
        // it without reading the local file, which is never created.
        var response = service.UploadFileVersionSilent($"imanage:Contract.docx:{Library}!{documentNumber}", new FilePath(Path.Combine(root, "x.docx")), new FileName("x.docx"));

        var failure = Assert.IsAssignableFrom<ImanageFailure>(response);
        Assert.Contains("original version number is unknown", failure.ErrorMessage);
        Assert.Equal(before, server.Requests.Count);
    }

    [Fact]
    public async Task OpeningADocumentTheServerDoesNotHaveFails()
    {
        Assert.True(service.TryConnectSilent() is ImanageSuccess);
        // A descriptor for a document number the server never assigned.
        var missing = ImanageFileDescriptor.FromRestDocument("Gone.docx", Library, 424242, 1);

        // The failed download surfaces from the loader as WorkerCommunicationException.
        await Assert.ThrowsAsync<WorkerCommunicationException>(
            () => new ImanageInputFileLoader(service).LoadAsync(missing, CancellationToken.None));
    }
}
