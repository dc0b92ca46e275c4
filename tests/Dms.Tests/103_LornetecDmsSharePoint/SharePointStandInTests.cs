using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Adapters;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// SharePoint (through Microsoft Graph) against the stand-in server (stubs/SharePoint.StandIn): pick a
/// document in a library, open it for comparison, save an edited copy back as a new version, through
/// the real SharePointService, GraphClientFactory, FileResolver and input-file loader. The server is
/// reached through the client's own Graph base URL setting.
/// </summary>
public sealed class SharePointStandInTests : SharePointStandInTestBase
{
    public SharePointStandInTests() : base("sharepoint-standin-") { }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        server.SaveVersion(DriveId, "Contracts/notes.txt", Encoding.UTF8.GetBytes("notes"));
    }

    [Fact]
    public async Task PickOpenAndSaveBack_MakesANewVersion()
    {
        // Pick: browse the library to the document, as the file manager does.
        using (var client = await service.GetGraphClient(false))
        {
            var folders = await client.Drives[DriveId].Items["root"].Children.GetAsync();
            var contracts = folders!.Value!.Single(i => i.Name == "Contracts");
            var files = await client.Drives[DriveId].Items[contracts.Id].Children.GetAsync();
            var picked = files!.Value!.Single(i => i.Name == "contract.docx");
            SharePointFileDescriptor descriptor = await service.ResolveFromDriveIds(DriveId, picked.Id!, null);

            // Open: the loader downloads the current version to a local file.
            LocalFile opened = await new SharePointInputFileLoader(service).LoadAsync(descriptor, CancellationToken.None);
            Assert.Equal(s_draft, File.ReadAllBytes((string)opened.FilePath));

            // Save back: the edited copy goes up under the same name in the same folder.
            File.WriteAllBytes((string)opened.FilePath, s_reviewed);
            ISharePointResponse saved = await service.UploadFile(DriveId, picked.ParentReference!.Id!, (string)opened.FilePath, "contract.docx");
            Assert.True(saved.Succeeded, (saved as SharePointFailure)?.ErrorMessage);

            Assert.Equal(new[] { "1.0", "2.0" }, server.Versions(DriveId, "Contracts/contract.docx"));
            var reopened = await new SharePointInputFileLoader(service).LoadAsync(descriptor, CancellationToken.None);
            Assert.Equal(s_reviewed, File.ReadAllBytes((string)reopened.FilePath));

            // The first version is still there and opens with its own content.
            var versions = Assert.IsType<SharePointSuccess<System.Collections.Generic.IEnumerable<SharePointFileDescriptor>>>(await service.GetVersionInfo(descriptor)).Result.ToList();
            Assert.Equal(new[] { "2.0", "1.0" }, versions.Select(v => v.FileVersionId));
            var first = await new SharePointInputFileLoader(service).LoadAsync(versions[1], CancellationToken.None);
            Assert.Equal(s_draft, File.ReadAllBytes((string)first.FilePath));
        }

        Assert.All(server.ReceivedTokens, t => Assert.Equal("stand-in-token", t));
    }

    [Fact]
    public async Task SavingUnderANewName_CreatesANewDocument()
    {
        string local = Path.Combine(root, "memo.docx");
        File.WriteAllBytes(local, s_reviewed);

        // A parent id equal to the drive id addresses the library's root folder.
        ISharePointResponse saved = await service.UploadFile(DriveId, DriveId, local, "memo.docx");

        Assert.True(saved.Succeeded, (saved as SharePointFailure)?.ErrorMessage);
        Assert.Equal(new[] { "1.0" }, server.Versions(DriveId, "memo.docx"));
    }

    [Fact]
    public async Task OpeningAMissingDocument_ReportsNotFound()
    {
        var error = await Assert.ThrowsAsync<SharePointServiceException>(() => service.ResolveFromDriveIds(DriveId, "no-such-item", null));

        Assert.Contains("not found", error.Message, StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task SignedOut_DownloadFailsWithoutReachingTheServer()
    {
        string itemId;
        using (var client = await service.GetGraphClient(false))
        {
            var contracts = (await client.Drives[DriveId].Items["root"].Children.GetAsync())!.Value!.Single(i => i.Name == "Contracts");
            itemId = (await client.Drives[DriveId].Items[contracts.Id].Children.GetAsync())!.Value!.Single(i => i.Name == "contract.docx").Id!;
        }
        SharePointFileDescriptor descriptor = await service.ResolveFromDriveIds(DriveId, itemId, null);
        await service.ClearTokenCache();
        int seen = server.ReceivedTokens.Count;

        ISharePointResponse response = await service.DownloadFile(descriptor, Path.Combine(root, "out.docx"));

        Assert.Contains("sign in", Assert.IsType<SharePointFailure>(response).ErrorMessage, StringComparison.OrdinalIgnoreCase);
        Assert.Equal(seen, server.ReceivedTokens.Count);
        Assert.False(File.Exists(Path.Combine(root, "out.docx")));
    }
}
