using System;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Ioc;
using ElraVan.WebHost.ComparisonViewer;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Sent from the compare selector to the main window when a comparison finishes and should be shown.
/// Carries a live <see cref="IComparisonResult"/>.
/// </summary>
public class ShowComparisonMessage
{
    /// <summary>Tab the comparison is shown in.</summary>
    public TabId TabId { get; }
    /// <summary>Comparison result to show.</summary>
    public IComparisonResult Result { get; }
    /// <summary>Temp files belonging to the comparison.</summary>
    public CompareWindowTempFilesSetBase TempFiles { get; }
    /// <summary>
    /// Viewer settings passed through to the window that shows the result.
    /// </summary>
    public ComparisonViewerConfig Config { get; }

    /// <summary>
    /// 0 means unclaimed, 1 means claimed; it only moves from 0 to 1, read and written through
    /// Volatile/Interlocked.
    /// </summary>
    private int claimed;

    /// <summary>The share of the run scope held by this message, or <c>null</c> when there is no run scope.</summary>
    public IDisposable? OwnedRun { get; }

    /// <summary>
    /// The run scope that produced this result, or <c>null</c> when there is none.
    /// </summary>
    public ComparisonRunScope? Run { get; }

    public ShowComparisonMessage(
        TabId tabId,
        IComparisonResult result,
        CompareWindowTempFilesSetBase tempFiles,
        ComparisonViewerConfig config,
        ComparisonRunScope? run = null)
    {
        this.TabId = tabId;
        this.Result = result;
        this.TempFiles = tempFiles;
        this.Config = config;
        this.Run = run;
        // Takes its own share of the run scope so the run outlives the sender; whoever ends up
        // with the message must dispose OwnedRun exactly once, either the claiming window or
        // SendAndReleaseUnclaimedRun.
        this.OwnedRun = run?.Share();
    }

    /// <summary>Whether a consumer has taken this message.</summary>
    public bool IsClaimed => Volatile.Read(ref this.claimed) != 0;

    /// <summary>
    /// Atomically claims this message for the single window that shows it. Returns <c>true</c> if this call took it.
    /// </summary>
    public bool TryClaim() => Interlocked.Exchange(ref claimed, 1) == 0;

    /// <summary>
    /// Sends the message and, if no window claims it after delivery, releases its run here.
    /// </summary>
    public void SendAndReleaseUnclaimedRun(IMessenger? messenger = null)
    {
        (messenger ?? WeakReferenceMessenger.Default).Send(this);

        // Send delivers synchronously, so by this point every recipient has had its chance to call
        // TryClaim; a claimed message leaves disposal of the share to the window that took it.
        if (!IsClaimed)
        {
            this.OwnedRun?.Dispose();
        }
    }
}
