/*
 * Holds the state behind one comparison window: the preprocessed comparison context, the latest
 * result, the viewer configuration and transport handler, and the set of temporary files. Context
 * and result are replaced as whole values rather than edited. The Update methods build new
 * contexts through WithSettings and record copies, and UpdateResult takes the context carried by
 * the result. The temp file set can be swapped, but a null replacement is ignored. The set is
 * disposed with the window only when OwnsTempFiles keeps its default of true.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;
using ElraVan.WebHost.ComparisonViewer;
using ElraVan.WebHost.ComparisonViewer.Transport;
using Lornetec.Utilities.NetStandard.Disposable;

namespace Lornetec.CompareTool.ComparisonDisplay;   

public class ComparisonWindowContext : LockableDisposableBase
{
    private CompareWindowTempFilesSetBase tempFilesSet;
    private ComparisonViewerConfig viewerConfig;
    private ComparisonViewerTransportHandler transportHandler;
    private PreprocessedComparisonContext context;
    private IComparisonResult result;
    private readonly bool restored;
    /// <summary>
    /// Defaults to true, and only an object initializer can set it to false; false stops
    /// PerformDispose from disposing the temp files.
    /// </summary>
    private readonly bool ownsTempFiles = true;

    public ComparisonViewerTransportHandler TransportHandler
    {
        get => this.transportHandler;
        set => this.transportHandler = value;
    }

    public ComparisonWindowContext(
        PreprocessedComparisonContext context,
        CompareWindowTempFilesSetBase tempFilesSet,
        ComparisonViewerConfig viewerConfig,
        IComparisonResult result)
    {
        this.tempFilesSet = tempFilesSet;
        this.viewerConfig = viewerConfig;
        this.Context = context;
        this.Result = result;
    }

    public PreprocessedComparisonContext Context
    {
        get => this.context;
        private set => this.context = value; 
    }

    public IComparisonResult Result
    {
        get => this.result;
        private set => this.result = value;
    }

    public bool Restored
    {
        get => this.restored;
        init => this.restored = value;
    }

    public bool OwnsTempFiles
    {
        get => this.ownsTempFiles;
        init => this.ownsTempFiles = value;
    }

    /// <summary>
    /// A restored window is not counted as a comparison view.
    /// </summary>
    public bool CountsAsComparisonView => !this.Restored;

    public void UpdateSettings(ComparisonLaunchSettings settings)
    {
        this.Context = this.Context.WithSettings(settings);
    }

    public void UpdateSettingsAndInputFiles(ComparisonLaunchSettings settings, 
        Dms.InputFile.IInputFile leftInput, Dms.InputFile.IInputFile rightInput)
    {
        // The with expression copies the context returned by WithSettings and replaces only the
        // two inputs, so every other context value is kept.
        this.Context = Context.WithSettings(settings) with
            {
                LeftInput = leftInput,
                RightInput = rightInput
            };
    }

    public void UpdateResult(IComparisonResult result)
    {
        this.Result = result;
        // The context is taken from the result so that the two stay in step; the result is stored
        // first.
        this.Context = result.Ctx;
    }

    public ComparisonViewerConfig ViewerConfig
    {
        get => this.viewerConfig;
        set => this.viewerConfig = value;
    }

    public CompareWindowTempFilesSetBase TempFiles => this.tempFilesSet;

    /// <summary>
    /// Both typed views cast the same field with as, so each returns null when the stored set is of
    /// the other type.
    /// </summary>
    public CompareWindowTempFilesSet TempFilesSet => this.tempFilesSet as CompareWindowTempFilesSet;

    public RedlineCompareWindowTempFilesSet RedlineTempFilesSet
    {
        get => this.tempFilesSet as RedlineCompareWindowTempFilesSet;
        set
        {
            if (value != null)
            {
                // A null value is ignored, so this setter can only replace the set, never clear
                // it.
                this.tempFilesSet = value;
            }
        }
    }
    
    public IEnumerable<int> ChangedPagesList { get; set; }

    public void UpdateTempFilesSet(CompareWindowTempFilesSetBase newTempFilesSet)
    {
        if (newTempFilesSet == null)
        {
            return;
        }
        
        this.tempFilesSet = newTempFilesSet;
    }

    protected override void PerformDispose(bool disposing)
    {
        if (this.OwnsTempFiles)
        {
            this.tempFilesSet.Dispose();
        }
    }
}
