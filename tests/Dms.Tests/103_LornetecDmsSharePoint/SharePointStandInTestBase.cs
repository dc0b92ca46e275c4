/*
 * Starts a SharePointStandInServer in a per-instance temp folder holding one version of
 * Contracts/contract.docx. It then wires a StandInAuthCoordinator, a GraphClientFactory aimed at
 * the server's Graph base URL, an empty OneDriveSyncRootCatalog and the SharePointService. Derived
 * classes pass a folder prefix; when they override InitializeAsync, they call this one first so
 * server and service exist.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Graph;
using Lornetec.Dms.SharePoint.Resolution;
using SharePoint.StandIn;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// Shared setup of the SharePoint stand-in tests: a stand-in server in a fresh temp folder holding one
/// library with Contracts/contract.docx, and the real SharePointService signed in against it.
/// </summary>
public abstract class SharePointStandInTestBase : IAsyncLifetime
{
    /// <summary>
    /// Every test addresses the library by this drive id.
    /// </summary>
    protected const string DriveId = "b!legal-documents";
    protected static readonly byte[] s_draft = Encoding.UTF8.GetBytes("first draft of the contract");
    protected static readonly byte[] s_reviewed = Encoding.UTF8.GetBytes("reviewed contract");

    protected readonly string root;
    protected SharePointStandInServer server = null!;
    /// <summary>
    /// private protected because StandInAuthCoordinator is internal; a protected field of that type
    /// in a public class would be a compile error.
    /// </summary>
    private protected StandInAuthCoordinator auth = null!;
    protected OneDriveSyncRootCatalog syncRoots = null!;
    protected SharePointService service = null!;

    protected SharePointStandInTestBase(string rootPrefix) =>
        root = Path.Combine(Path.GetTempPath(), rootPrefix + Guid.NewGuid().ToString("N"));

    public virtual async Task InitializeAsync()
    {
        server = await SharePointStandInServer.StartAsync(root);
        // This first save is version "1.0" in the tests' version assertions.
        server.SaveVersion(DriveId, "Contracts/contract.docx", s_draft);

        auth = new StandInAuthCoordinator("stand-in-token");
        var graph = new GraphClientFactory(auth, server.GraphBaseUrl);
        syncRoots = new OneDriveSyncRootCatalog();
        // The Graph client and the share resolver use the same auth, so signing out affects both.
        service = new SharePointService(auth, new FileResolver(syncRoots, new GraphShareResolver(graph, auth)), graph);
    }

    public async Task DisposeAsync()
    {
        // Stops the server before deleting its folder recursively.
        await server.DisposeAsync();
        Directory.Delete(root, true);
    }
}
