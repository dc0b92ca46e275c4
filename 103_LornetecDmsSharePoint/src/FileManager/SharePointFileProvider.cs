#nullable enable

using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using ElraVan.WebHost;
using ElraVan.WebHost.FileManager;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint;
using Lornetec.Dms.SharePoint.Adapters;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using log4net;

namespace Lornetec.Dms.SharePoint.FileManager;

/// <summary>
/// SharePoint implementation of IFileManagerFileProvider that bridges the SharePoint data model
/// with the generic FileManager component.
/// </summary>
public partial class SharePointFileProvider : IFileManagerFileProvider
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    
    private readonly ISharePointService _sharePointService;
    private ItemLocator? _lastLocator;
    private bool _heavyUsageModeEnabled;

    /// <summary>
    /// Shared drive item cache service.
    /// </summary>
    private static readonly DriveItemCacheService DriveItemCache = new DriveItemCacheService();

    /// <summary>
    /// Adding a segment clears any search query, so navigating always drops the active search.
    /// </summary>
    private static IItemLocator AppendToItemLocator(IItemLocator locator, string part) => new ItemLocator(locator.Path.Concat(new[] { part }).ToList(), null);
    private static IItemLocator WithSearchQuery(IItemLocator locator, string? searchQuery) => new ItemLocator(locator.Path, searchQuery);
    private static IItemLocator WithoutSearchQuery(IItemLocator locator) => new ItemLocator(locator.Path, null);

    /// <summary>
    /// Uses the round-trip "o" format, which keeps the offset. A null timestamp gives an empty
    /// string.
    /// </summary>
    private static string LastIso8601Stamp(DateTimeOffset? timestamp) => timestamp != null ? ((DateTimeOffset)timestamp).ToString("o") : "";

    /// <summary>
    /// Returns true if any of the permissions grants write or owner access.
    /// </summary>
    private static bool HasWritePermission(List<Permission> permissions)
        => permissions.Any(permission => permission.Roles != null && (permission.Roles.Contains("write") || permission.Roles.Contains("owner")));

    /// <summary>
    /// Constructs a new SharePointFileProvider with the specified SharePoint service.
    /// </summary>
    /// <param name="sharePointService">The SharePoint service for accessing file operations.</param>
    public SharePointFileProvider(ISharePointService sharePointService)
    {
        _sharePointService = sharePointService;
    }

    /// <summary>
    /// Only the segment after the first '|' is returned, and the last matching segment wins when
    /// there are several.
    /// </summary>
    private static string? GetSiteId(IItemLocator locator)
        => locator.Path.LastOrDefault(part => part.StartsWith("SITE|"))?.Split('|')[1];

    private static string? GetDriveId(IItemLocator locator)
        => locator.Path.LastOrDefault(part => part.StartsWith("DRIVE|"))?.Split('|')[1];

    /// <summary>
    /// The last "DRIVE|" segment gives the drive ID; if nothing follows it, the drive ID is also
    /// used as the item ID so the drive root acts as the target. Example: [SITE|s1, DRIVE|d7]
    /// yields (d7, d7), and [SITE|s1, DRIVE|d7, f3] yields (d7, f3). With no drive segment, both
    /// parts can be null.
    /// </summary>
    private static (string? DriveId, string? ItemId) GetDriveIdAndItemId(IItemLocator locator)
    {
        string? drivePart = locator.Path.LastOrDefault(part => part.StartsWith("DRIVE|"));
        string? lastPart = locator.Path.LastOrDefault();
        string? driveId = drivePart?.Split('|')[1];
        if (drivePart == lastPart)
        {
            return (driveId, driveId);
        }
        return (driveId, lastPart);
    }

    /// <summary>
    /// True when the path ends in a plain item segment rather than a site or drive marker. An empty
    /// path counts as an item because its last part becomes an empty string.
    /// </summary>
    private static bool IsItemLocator(IItemLocator locator)
    {
        string lastPart = locator.Path.LastOrDefault() ?? string.Empty;
        return !lastPart.StartsWith("SITE|") && !lastPart.StartsWith("DRIVE|");
    }

    public void SaveFile(IItemLocator destinationFolder, string localPath, string name)
    {
        Logger.Info($"Saving file to {string.Join("/", destinationFolder.Path)} with name: {name}");

        (string? driveId, string? itemId) = GetDriveIdAndItemId(destinationFolder);
        // Check for SharePoint failure
        if (_sharePointService.UploadFile(driveId, itemId, localPath, name).ConfigureAwait(false).GetAwaiter().GetResult() is SharePointFailure failure)
        {
            Logger.Error($"Error saving file: {failure.ErrorMessage}");
            throw new Exception(failure.ErrorMessage);
        }
    }

    #region Public helpers mapping FileGoneException.Locator

    /// <summary>
    /// Converts an IItemLocator to an IInputFile by resolving it via the SharePoint service.
    /// </summary>
    public IInputFile MapLocatorToInputFile(IItemLocator locator)
    {
        var threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        var isDispatcherThread = System.Windows.Application.Current?.Dispatcher.CheckAccess() ?? false;
        Logger.Info($"[ENTER] MapLocatorToInputFile for locator: {string.Join("/", locator.Path)}, ThreadId={threadId}, IsDispatcherThread={isDispatcherThread}");
        
        (string? driveId, string? itemId) = GetDriveIdAndItemId(locator);
        Logger.Info($"Calling ResolveFromDriveIds for drive={driveId}, item={itemId}, ThreadId={threadId}");
        
        // Blocks until resolution completes. Thread and dispatcher details are logged so that
        // calls made on the UI thread can be spotted.
        SharePointFileDescriptor result =
            _sharePointService.ResolveFromDriveIds(driveId, itemId, locator.VersionIdentifier).ConfigureAwait(false).GetAwaiter().GetResult();
        Logger.Info($"[EXIT] MapLocatorToInputFile completed successfully, ThreadId={threadId}");

        return result;
    }

    /// <summary>
    /// Converts an IInputFile to an IItemLocator path by gathering data from the object.
    /// </summary>
    public IItemLocator MapInputFileToLocator(IInputFile inputFile)
    {
        Logger.Info($"Mapping input file to locator for file from source: {inputFile.Source}");
        
        // Only SharePoint sources reach the cast below. Other sources are rejected here instead of
        // failing with an invalid cast.
        if (inputFile.Source != FileSource.SharePoint)
        {
            throw new InvalidOperationException("Input file is not from SharePoint.");
        }

        SharePointFileDescriptor sharePointFile = (SharePointFileDescriptor)inputFile;
        (string? siteName, string driveName, string itemName) = _sharePointService.GetDriveItemPathDetails(sharePointFile).ConfigureAwait(false).GetAwaiter().GetResult();
        
        // The service returns the site, drive and item IDs. A bare "MISSING" segment stands for the
        // folders between drive and item, which ResolveMissingElementsOfLocatorPath fills in;
        // GetDriveIdAndItemId reads the drive and item IDs from this form as it is.
        List<string> locatorParts = new List<string>();
        if (siteName != null)
        {
            locatorParts.Add("SITE|" + siteName);
        }
        locatorParts.Add("DRIVE|" + driveName);
        locatorParts.Add("MISSING");
        locatorParts.Add(itemName);
        
        return new ItemLocator(locatorParts, null);
    }

    #endregion

    #region Last Location Management

    /// <summary>Returns the last location where the picker was.</summary>
    public IItemLocator? GetLastLocation()
        => _lastLocator;

    /// <summary>Stores the last state of the picker.</summary>   
    public void SetLastLocation(IItemLocator locator)
        => _lastLocator = (ItemLocator)locator;

    /// <summary>
    /// This method only stores the flag in this file.
    /// </summary>
    public void SetHeavyUsageModeEnabled(bool enabled)
        => _heavyUsageModeEnabled = enabled;

    #endregion
}
