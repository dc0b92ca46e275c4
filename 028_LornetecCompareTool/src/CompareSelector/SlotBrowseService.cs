using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.InputFile;
using static Lornetec.CompareTool.CompareSelector.MultiplePairsUi.SideViewModel;
using Lornetec.CompareTool.CompareSelector.RecentDocuments;
using Lornetec.Dms;
using Lornetec.Dms.Renvobex;
using Lornetec.Dms.Quaritra;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Dms.NetDocuments.Adapters;
using Lornetec.Dms.SharePoint.Adapters;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Opens the slot Browse picker for the given DMS and hands the picked files back.
/// </summary>
public class SlotBrowseService
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SlotBrowseService));

    private readonly InputFilesSelectorService inputFilesSelectorService;
    private readonly IDialogService dialogService;
    private readonly Func<LicensedFeatures> licensedFeatures;
    private readonly RenvobexOneDriveInputFileRemap renvobexOneDriveRemap;

    public SlotBrowseService(
        InputFilesSelectorService inputFilesSelectorService,
        IDialogService dialogService,
        Func<LicensedFeatures> licensedFeatures,
        RenvobexOneDriveInputFileRemap renvobexOneDriveRemap)
    {
        this.inputFilesSelectorService = inputFilesSelectorService;
        this.dialogService = dialogService;
        this.licensedFeatures = licensedFeatures;
        this.renvobexOneDriveRemap = renvobexOneDriveRemap;
    }

    /// <summary>
    /// Picks the picker type for the slot's browse kind; onFilesSelected gets the remapped files.
    /// </summary>
    public void HandleBrowse(SideBrowseType browseType, Action<List<IInputFile>> onFilesSelected)
    {
        switch (browseType)
        {
            case SideBrowseType.Dms:
                // With no DMS licensed the Dms button does nothing and no picker opens.
                if (FavouriteDms(licensedFeatures()) is { } favourite)
                {
                    HandleBrowse(favourite, onFilesSelected);
                }

                break;
            case SideBrowseType.Imanage:
                OpenFileSelector<ImanageFileDescriptor>(onFilesSelected);
                break;
            case SideBrowseType.NetDocs:
                OpenFileSelector<NetDocsFileDescriptor>(onFilesSelected);
                break;
            case SideBrowseType.SharePoint:
                OpenFileSelector<SharePointFileDescriptor>(onFilesSelected);
                break;
            case SideBrowseType.Renvobex:
                OpenFileSelector<RenvobexFileDescriptor>(onFilesSelected);
                break;
            case SideBrowseType.Quaritra:
                OpenFileSelector<QuaritraFileDescriptor>(onFilesSelected);
                break;
            // Any other kind, including Local, falls back to the local file picker.
            default:
                OpenFileSelector<LocalInputFile>(onFilesSelected);
                break;
        }
    }

    // The DMS the Dms-kind Browse button opens to, by what the user is licensed for. Not the persisted slot kind,
    // which on a fresh slot is the legacy "Dms" no matter which DMS is licensed.
    internal static SideBrowseType? FavouriteDms(LicensedFeatures features)
    {
        // Order sets precedence when several DMS are licensed: iManage, then NetDocuments,
        // Quaritra, Renvobex, SharePoint.
        return features.ImanageEnabled ? SideBrowseType.Imanage
               : features.NetDocsEnabled ? SideBrowseType.NetDocs
               : features.QuaritraEnabled ? SideBrowseType.Quaritra
               : features.RenvobexEnabled ? SideBrowseType.Renvobex
               : features.SharePointEnabled ? SideBrowseType.SharePoint
               : null;
    }

    private void OpenFileSelector<T>(Action<List<IInputFile>> onFilesSelected)
        where T : IInputFile
    {
        // Marks each phase of the picker round trip so a slow Browse shows where the time went.
        var clickTiming = FileAddTiming.Start(Log, "slot browse click");
        _ = Task.Run
        (
            () =>
            {
                try
                {
                    clickTiming.Mark("browse task started");
                    // The picker runs off the UI thread, so onFilesSelected is also called on this
                    // pool thread and must marshal any UI work itself.
                    var inputFiles = renvobexOneDriveRemap.Remap(
                        this.inputFilesSelectorService
                            .OpenFilesSelector<T>()
                            .Cast<IInputFile>());

                    clickTiming.Finish($"picker returned {inputFiles.Count} file(s)");

                    // Cancelling the picker gives an empty list; the callback is never called with
                    // no files.
                    if (inputFiles.Count == 0)
                    {
                        return;
                    }

                    onFilesSelected(inputFiles);
                }
                catch (InputFileException ex)
                {
                    Log.Error("Unable to load file selector", ex);
                    ExceptionsPubSub.Instance.RequestHandling(ex);
                    this.dialogService.Error(ex.Message);
                }
            });
    }

    /// <summary>
    /// Records that the recent-files dialog was opened, tagged with the source it was opened from.
    /// </summary>
    internal static void EmitRecentFilesDialogOpened(RecentFilesDialogSource source)
    {
        TrackInsightsPubSub.Instance.TrackCustomRequest(
            LoggingDtoBuilder.BuildForRecentFilesDialogOpened(source.ToString()));
    }

    /// <summary>
    /// Records that the recent-files dialog was closed, tagged with the source it was opened from and whether it
    /// ended with a selection.
    /// </summary>
    internal static void EmitRecentFilesDialogClosed(RecentFilesDialogSource source, bool hasSelection)
    {
        TrackInsightsPubSub.Instance.TrackCustomRequest(
            LoggingDtoBuilder.BuildForRecentFilesDialogClosed(source.ToString(), hasSelection));
    }
}
