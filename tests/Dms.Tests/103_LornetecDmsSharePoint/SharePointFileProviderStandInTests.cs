/*
 * Runs the file manager's SharePointFileProvider over the base class's server and
 * SharePointService. Tests walk folder listings with GetItemDetails, map a file's locator to a
 * SharePointFileDescriptor, load it and save it back. The exporter test drives a save through
 * SaveClickFileManagerLauncher. Server version lists show whether a save added a version or made a
 * new document. Failures come back as FailureResult with an HTTP-style code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Dms.SharePoint.FileManager;
using Lornetec.FileManager;
using Lornetec.Utilities.NetStandard.Files;
using Xunit;

namespace Lornetec.Dms.Tests;

/// <summary>
/// The file manager's SharePoint provider (Lornetec.Dms.SharePoint.Graph's SharePointFileProvider, the one
/// the compare tool and the sweeper register) against the stand-in server: browse a library to a document,
/// open it, save an edited copy back into its folder, through the real SharePointService underneath.
/// </summary>
public sealed class SharePointFileProviderStandInTests : SharePointStandInTestBase
{
    /// <summary>
    /// Assigned in InitializeAsync, after the base setup has created service, syncRoots and auth.
    /// </summary>
    private SharePointFileProvider provider = null!;

    public SharePointFileProviderStandInTests() : base("sharepoint-provider-") { }

    public override async Task InitializeAsync()
    {
        // Must run first: the provider below needs the service, sync root catalog and auth it
        // creates.
        await base.InitializeAsync();
        // Site discovery only feeds the top-level listing, which these tests do not open.
        provider = new SharePointFileProvider(service, null, syncRoots, auth);
    }

    /// <summary>
    /// Fails the test unless the lookup succeeds and the item is a folder.
    /// </summary>
    private async Task<FolderDetails> OpenFolder(IItemLocator locator)
    {
        var result = Assert.IsType<SuccessResult>(await provider.GetItemDetails(locator));
        return Assert.IsType<FolderDetails>(result.Value);
    }

    [Fact]
    public async Task BrowseOpenAndSaveBack_ThroughTheProvider()
    {
        // Locator segments: "DRIVE|" plus the drive id, then "root" for the library's top folder.
        FolderDetails library = await OpenFolder(new ItemLocator(new List<string> { "DRIVE|" + DriveId, "root" }));
        FolderDetails contracts = library.ChildrenPreview!.OfType<FolderDetails>().Single(f => f.DisplayName == "Contracts");
        FolderDetails inContracts = await OpenFolder(contracts.Locator);
        FileDetails picked = inContracts.ChildrenPreview!.OfType<FileDetails>().Single(f => f.DisplayName == "contract.docx");
        // The listed size equals the one saved version, s_draft.
        Assert.Equal(s_draft.Length, picked.Bytes);

        var descriptor = Assert.IsType<SharePointFileDescriptor>(provider.MapLocatorToInputFile(picked.Locator));
        LocalFile opened = await new SharePointInputFileLoader(service).LoadAsync(descriptor, CancellationToken.None);
        Assert.Equal(s_draft, File.ReadAllBytes((string)opened.FilePath));

        File.WriteAllBytes((string)opened.FilePath, s_reviewed);
        // Saving under the existing name into Contracts adds a version instead of a new document,
        // giving "1.0" and "2.0".
        provider.SaveFile(contracts.Locator, (string)opened.FilePath, "contract.docx");

        Assert.Equal(new[] { "1.0", "2.0" }, server.Versions(DriveId, "Contracts/contract.docx"));
    }

    [Fact]
    public async Task SavingAResultThroughTheExporter_UploadsItIntoTheFolderLastOpened()
    {
        // The file manager last showed Contracts, so the save window opens there.
        FolderDetails library = await OpenFolder(new ItemLocator(new List<string> { "DRIVE|" + DriveId, "root" }));
        provider.SetLastLocation(library.ChildrenPreview!.OfType<FolderDetails>().Single(f => f.DisplayName == "Contracts").Locator);
        string result = Path.Combine(root, "result.pdf");
        File.WriteAllBytes(result, s_reviewed);
        // The launcher replays a Save click with the suggested name and the last location set
        // above.
        var exporter = new SharePointOutputExporter(new SaveClickFileManagerLauncher(provider), provider, new DefaultFileManagerConfig(), service);

        ExporterResult saved = exporter.Export(new[] { new ExportTarget(result, new FileName("contract redline.pdf")) });

        Assert.Equal((true, Culture.Messages.Exporter_Save_Successful), (saved.Success, saved.ResultMsg));
        // The result arrives as a new document with one version, and contract.docx is left at
        // "1.0".
        Assert.Equal(new[] { "1.0" }, server.Versions(DriveId, "Contracts/contract redline.pdf"));
        Assert.Equal(new[] { "1.0" }, server.Versions(DriveId, "Contracts/contract.docx"));
    }

    [Fact]
    public async Task AMissingItem_IsReportedAsNotFound()
    {
        // An unknown item id is reported with code 404.
        var failure = Assert.IsType<FailureResult>(await provider.GetItemDetails(new ItemLocator(new List<string> { "DRIVE|" + DriveId, "no-such-item" })));

        Assert.Equal(404, failure.Code);
    }

    [Fact]
    public async Task DeletingALibraryItself_IsRefused()
    {
        // A locator with only the drive segment addresses the library itself; the refusal comes
        // back as code 500, and the document keeps its single version.
        var failure = Assert.IsType<FailureResult>(await provider.DeleteItem(new ItemLocator(new List<string> { "DRIVE|" + DriveId })));

        Assert.Equal(500, failure.Code);
        Assert.Equal(new[] { "1.0" }, server.Versions(DriveId, "Contracts/contract.docx"));
    }
}
