using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.HtmlClipboard;
using Lornetec.ExceptionHandling;
using Lornetec.Html.Compare;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using HtmlAgilityPack;
using log4net;

namespace Lornetec.CompareTool.CompareSelector.TextOnlyPreview;

public class TextOnlyPreviewViewModel : ObservableRecipient
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(TextOnlyPreviewViewModel));

    public delegate TextOnlyPreviewViewModel Factory(CompareSelectorSessionId sessionId);

    private readonly HtmlToAsposeDocumentConverter _htmlToAsposeDocumentConverter;
    private readonly CompareSelectorSessionId _sessionId;
    private readonly ICompareSelectorSessionMessenger _sessionMessenger;
    private readonly IDispatcherWrapper _dispatcher;
    private readonly Func<LicensedFeatures> _licensedFeatures;

    private readonly LatestWorkScheduler _latestWorkScheduler;

    private string _originalText;
    private string _redlinedText;

    private bool _isInOriginalMode;

    private bool _isInRedlinedMode;

    private string _currentHtml;

    private readonly IRelayCommand _copyRedlineCommand;
    private readonly IRelayCommand _copyTrackedChangesCommand;
    private readonly IRelayCommand _copyAiReadyRedlineCommand;

    public IRelayCommand CopyRedlineCommand => _copyRedlineCommand;
    public IRelayCommand CopyTrackedChangesCommand => _copyTrackedChangesCommand;
    public IRelayCommand CopyAiReadyRedlineCommand => _copyAiReadyRedlineCommand;

    private Visibility _visibility = Visibility.Collapsed;
    private FlowDocument _previewDocument;

    public TextOnlyPreviewViewModel(
        HtmlToAsposeDocumentConverter htmlToAsposeDocumentConverter,
        CompareSelectorSessionId sessionId,
        ICompareSelectorSessionMessenger sessionMessenger,
        IDispatcherWrapper dispatcher,
        Func<LicensedFeatures> licensedFeatures)
    {
        _latestWorkScheduler = new LatestWorkScheduler();

        _originalText = string.Empty;
        _redlinedText = string.Empty;
        _previewDocument = new FlowDocument();

        _htmlToAsposeDocumentConverter = htmlToAsposeDocumentConverter;
        _sessionId = sessionId;
        _sessionMessenger = sessionMessenger;
        _dispatcher = dispatcher;
        _licensedFeatures = licensedFeatures;

        _copyRedlineCommand = new RelayCommand(CopyRedlineToClipboard);
        _copyTrackedChangesCommand = new RelayCommand(CopyTrackedChangesToClipboard);
        _copyAiReadyRedlineCommand = new RelayCommand(CopyAiReadyRedlineToClipboard);

        _sessionMessenger.Register<TextOnlyPreviewViewModel, TextInputUpdatedMessage>(this, (recipient, message) => recipient.UpdateTextAndRedrawPreviewAsync(message));
        _sessionMessenger.Register<TextOnlyPreviewViewModel, FileSelectorsSwappedMessage>(this, (recipient, _) => recipient.HandleFileSelectorSwap());
    }

    public Visibility Visibility
    {
        get => _visibility;
        private set
        {
            // SetProperty returns false when the value is unchanged. The view is therefore tracked
            // only on a change to Visible, not on every update.
            if (SetProperty(ref _visibility, value))
            {
                if (value == Visibility.Visible)
                {
                    TrackViewed();
                }
            }
        }
    }

    public FlowDocument PreviewDocument
    {
        get => _previewDocument;
        private set => SetProperty(ref _previewDocument, value);
    }

    private void HandleFileSelectorSwap()
    {
        // do the swap
        (_originalText, _redlinedText) = (_redlinedText, _originalText);
        (_isInOriginalMode, _isInRedlinedMode) = (_isInRedlinedMode, _isInOriginalMode);

        UpdateVisibility();
        RefreshPreviewAsync();
    }

    private async Task UpdateTextAndRedrawPreviewAsync(TextInputUpdatedMessage message)
    {
        switch (message.Side)
        {
            case Side.Left:
                _originalText = message.Text;
                _isInOriginalMode = message.IsInTextMode;
                break;
            case Side.Right:
                _redlinedText = message.Text;
                _isInRedlinedMode = message.IsInTextMode;
                break;
            default:
                // Unknown sides are ignored without touching visibility or the preview.
                return;
        }

        UpdateVisibility();
        await RefreshPreviewAsync();
    }

    private void UpdateVisibility()
    {
        var newVisibility = _isInOriginalMode && _isInRedlinedMode && _licensedFeatures().IsLegalMode
            ? Visibility.Visible
            : Visibility.Collapsed;

        Visibility = newVisibility;
    }

    private async Task RefreshPreviewAsync()
    {
        // Only needs both sides in text mode. The licence check only affects Visibility, so the
        // preview can still be computed while collapsed.
        if (!_isInOriginalMode || !_isInRedlinedMode)
        {
            return;
        }

        if (_latestWorkScheduler.EnqueueWorkAndTryStart())
        {
            // The loop must keep calling ShouldContinueProcessing until it returns false, even
            // when a pass is skipped. Otherwise the counter never returns to 0, and no later
            // update could start a new loop.
            while (_latestWorkScheduler.ShouldContinueProcessing())
            {
                // A side may have left text mode while a pass was queued. Skip the compare but
                // still let the scheduler drain.
                if (!_isInOriginalMode || !_isInRedlinedMode)
                {
                    continue;
                }

                // Reads the current fields, not the values from when this call started. A single
                // pass therefore covers every edit queued while the previous compare ran.
                var htmlDoc = await GetRedlinedHtmlDocument();
                UpdatePreview(htmlDoc);
            }
        }
    }

    private void UpdatePreview(string html)
    {
        // The FlowDocument is created and assigned on the dispatcher, because the bound view reads
        // it from there.
        _dispatcher.Run(() =>
        {
            // Null means the compare threw (see GetRedlinedHtmlDocument). An empty result is shown
            // the same way.
            if (string.IsNullOrEmpty(html))
            {
                var flowDoc = new FlowDocument();
                var para = new Paragraph();
                para.Inlines.Add(new Run("Sorry, an error occurred during preview."));
                flowDoc.Blocks.Add(para);
                PreviewDocument = flowDoc;
            }
            else
            {
                PreviewDocument = HtmlToFlowDocumentConverter.Convert(html);
            }
        });
    }

    private async Task<string?> GetRedlinedHtmlDocument()
    {
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var response = await HtmlCompareApi.ComparePlainText(_originalText, _redlinedText);
            // Stopped before tracking so the reported time covers only the compare call.
            stopwatch.Stop();

            _currentHtml = response.Document;

            TrackExecution(_originalText.Length, _redlinedText.Length, stopwatch.Elapsed);
            return response.Document;
        }
        catch (Exception e)
        {
            stopwatch.Stop();
            TrackExecution(_originalText.Length, _redlinedText.Length, stopwatch.Elapsed, e);
            _log.Error(e);
            // Cleared on failure so all three copy commands do nothing, instead of copying a
            // redline that no longer matches the shown text.
            _currentHtml = null;
            return null;
        }
    }

    private void CopyRedlineToClipboard()
    {
        // Nothing to copy until a compare has succeeded.
        if (string.IsNullOrEmpty(_currentHtml))
        {
            return;
        }

        try
        {
            // Extract just the content inside <body> to avoid the wrapper creation
            const string prefix = "<html><body>";
            const string suffix = "</body></html>";

            // The substring below relies on this exact wrapper with no whitespace or attributes.
            // Example: "<html><body>x</body></html>" has length 27, and 27 - 12 - 14 = 1, giving
            // "x".
            Assert.That(_currentHtml!.StartsWith(prefix, StringComparison.Ordinal));
            Assert.That(_currentHtml.EndsWith(suffix, StringComparison.Ordinal));

            var length = _currentHtml.Length - prefix.Length - suffix.Length;
            var bodyContent = _currentHtml.Substring(prefix.Length, length);

            // Passes only the body fragment so the writer does not add a second html/body wrapper
            // around it.
            WordHtmlClipboardWriter.WriteToClipboard("", bodyContent);
        }
        catch (Exception ex)
        {
            _log.Error("Failed to copy preview HTML to clipboard", ex);
        }
    }

    private void CopyTrackedChangesToClipboard()
    {
        if (string.IsNullOrEmpty(_currentHtml))
        {
            return;
        }

        try
        {
            var rtfContent = _htmlToAsposeDocumentConverter.Convert(_currentHtml);
            RtfClipboardWriter.WriteToClipboard(rtfContent);
        }
        catch (Exception ex)
        {
            _log.Error("Failed to copy preview HTML to tracked-changes clipboard format", ex);
        }
    }

    private void CopyAiReadyRedlineToClipboard()
    {
        if (string.IsNullOrEmpty(_currentHtml))
        {
            return;
        }

        try
        {
            var aiReadyOutput = BuildAiReadyRedline(_currentHtml);
            Clipboard.SetText(aiReadyOutput);
        }
        catch (Exception ex)
        {
            _log.Error("Failed to copy AI-Ready Redline to clipboard", ex);
        }
    }

    private static string BuildAiReadyRedline(string html)
    {
        var sb = new StringBuilder();
        sb.AppendLine("---");
        sb.AppendLine("# AI-READY REDLINE");
        sb.AppendLine("scope: \"Live Redline Preview\"");
        // Uses the invariant culture and UTC so the header timestamp does not depend on the user's
        // locale or time zone.
        sb.AppendLine(CultureInfo.InvariantCulture, $"generated_at: \"{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ssZ}\"");
        sb.AppendLine("---");
        sb.AppendLine();

        sb.Append(ProcessHtmlToAiReady(html));

        return sb.ToString();
    }

    private static string ProcessHtmlToAiReady(string html)
    {
        var htmlDoc = new HtmlDocument();
        htmlDoc.LoadHtml(html);

        // Falls back to the document root when the HTML has no body element.
        var bodyNode = htmlDoc.DocumentNode.SelectSingleNode("//body") ?? htmlDoc.DocumentNode;
        var sb = new StringBuilder();
        
        // Find all top level paragraph nodes
        var paragraphNodes = bodyNode.ChildNodes.Where(node => node.NodeType == HtmlNodeType.Element && node.Name == "p").ToList();

        if (paragraphNodes.Count > 0)
        {
            for (var i = 0; i < paragraphNodes.Count; i++)
            {
                ProcessNode(paragraphNodes[i], sb, new RedlineStyle());
                // Adds a blank line between paragraphs but not after the last one, so the output
                // does not end with extra newlines.
                if (i < paragraphNodes.Count - 1)
                {
                    sb.AppendLine();
                    sb.AppendLine();
                }
            }
        }
        else
        {
            // Falls back to walking the whole body when the HTML has no top-level paragraphs, so
            // plain content is still emitted.
            ProcessNode(bodyNode, sb, new RedlineStyle());
        }

        return sb.ToString();
    }

    /// <summary>
    /// Both flags are tracked so nested markup can combine. Text that is both deleted and inserted
    /// is written unmarked.
    /// </summary>
    private readonly record struct RedlineStyle(bool IsDeleted = false, bool IsInserted = false);

    private static void ProcessNode(HtmlNode node, StringBuilder sb, RedlineStyle currentStyle)
    {
        if (node.NodeType == HtmlNodeType.Text)
        {
            // Text nodes can still carry entities such as &amp;, so they are decoded before being
            // written as plain text.
            var text = WebUtility.HtmlDecode(node.InnerText);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Deletions are written as {-text-} and insertions as {+text+}. Each text node gets
            // its own markers, so one styled span split across nodes becomes several marked
            // pieces.
            if (currentStyle.IsDeleted && !currentStyle.IsInserted)
            {
                sb.Append("{-").Append(text).Append("-}");
            }
            else if (currentStyle.IsInserted && !currentStyle.IsDeleted)
            {
                sb.Append("{+").Append(text).Append("+}");
            }
            else
            {
                sb.Append(text);
            }
            return;
        }

        // Comments and other non-element nodes produce no output.
        if (node.NodeType != HtmlNodeType.Element)
        {
            return;
        }

        switch (node.Name)
        {
            // s is treated like del and u like ins, matching how the compare HTML marks changes.
            case "s":
            case "del":
                foreach (var child in node.ChildNodes)
                {
                    // "with" copies the style for this subtree only, so siblings after the closing
                    // tag keep the outer style.
                    ProcessNode(child, sb, currentStyle with { IsDeleted = true });
                }
                break;
            case "u":
            case "ins":
                foreach (var child in node.ChildNodes)
                {
                    ProcessNode(child, sb, currentStyle with { IsInserted = true });
                }
                break;
            case "br":
                sb.AppendLine();
                break;
            // o:p elements are dropped together with anything inside them.
            case "o:p":
                // Skip dummy paragraph tags
                break;
            // Unknown elements, including nested p and span, add no text of their own but pass the
            // current style to their children.
            default:
                foreach (var child in node.ChildNodes)
                {
                    ProcessNode(child, sb, currentStyle);
                }
                break;
        }
    }

    private void TrackViewed()
    {
        var loggingDto = LoggingDtoBuilder.BuildForViewShown(
            "TextOnlyPreview",
            new ComparisonId("(empty)"),
            _sessionId);

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }

    private void TrackExecution(int leftLength, int rightLength, TimeSpan elapsed, Exception? exception = null)
    {
        // Only the exception type name is logged here. The full exception goes to the log4net
        // logger.
        var exceptionType = exception?.GetType().Name;

        var loggingDto = LoggingDtoBuilder.BuildForTextOnlyPreviewExecution(
            leftLength,
            rightLength,
            elapsed.TotalSeconds,
            _sessionId,
            exceptionType);

        TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
    }
}

/// <remarks>
/// When an asynchronous job is expensive we need to decide what to do with results:
/// <list type="bullet">
///     <item>Completely ignore the result and not start new work. This results in only one job running at any time. If
///     new work comes in while the job is running the new work item(s) will be dropped.</item>
///     <item>Cancel the running job and and start a new one. This can have the undesired effect that it's never
///     possible to generate results, because as soon as a new jobs starts the old one is cancelled even before it had
///     any chance to finish.</item>
///     <item>Allow parallel execution of multiple long-running jobs. This is expensive and undesirable.</item>
/// </list>
/// This class implements the alternative approach:
/// <list type="bullet">
///     <item>When a new job is incoming, enqueue it as long as one other job is running.</item>
///     <item>When a job finishes, and new work is incoming, don't start a new job but start the same work again. This
///     makes sure there's only ever one running job, and a new one is only started when there has actually been new
///     work.</item>
/// </list>
/// </remarks>
internal class LatestWorkScheduler
{
    /// <summary>
    /// The amount of work that is outstanding, measured in "stack frames" that are in the
    /// <see cref="EnqueueWorkAndTryStart">EnqueueWorkAndTryStart</see> method
    /// </summary>
    private int _numTimesWorkWasEnqueued;

    /// <summary>
    /// The value of <see cref="_numTimesWorkWasEnqueued"/> when the last time
    /// <see cref="ShouldContinueProcessing"/> was called
    /// </summary>
    private int _numTimesWorkWasEnqueuedLastTimeWeStartedProcessing;

    /// <summary>
    /// try to start processing the work item; if another work item is already being processed it will be enqueued
    /// until the other work item is done.
    /// </summary>
    /// <returns>true if processing is started, false otherwise</returns>
    public bool EnqueueWorkAndTryStart()
    {
        // Only the caller that moves the counter from 0 to 1 owns the processing loop. Later
        // callers only bump the counter, so the running loop does one more pass for them.
        if (Interlocked.Increment(ref _numTimesWorkWasEnqueued) == 1)
        {
            // Reset so the first ShouldContinueProcessing call sees 0 < current count and always
            // runs at least one pass.
            _numTimesWorkWasEnqueuedLastTimeWeStartedProcessing = 0;
            return true;
        }

        return false;
    }


    public bool ShouldContinueProcessing()
    {
        var numTimesWorkWasEnqueued = _numTimesWorkWasEnqueuedLastTimeWeStartedProcessing;
        // Compares the counter with the value seen on the previous pass. If nothing was enqueued
        // since then, the counter is reset to 0 so the next EnqueueWorkAndTryStart starts a fresh
        // loop. If something was enqueued, it is left alone and the new value is remembered.
        // Example: one enqueue, so the counter is 1; the first call sees 0 < 1 and runs a pass.
        // The second call swaps 1 for 0 and returns false. If two enqueues arrive during that
        // pass, the counter is 3, the swap fails, and 1 < 3 runs one more pass covering both.
        _numTimesWorkWasEnqueuedLastTimeWeStartedProcessing = Interlocked.CompareExchange(ref _numTimesWorkWasEnqueued, 0, numTimesWorkWasEnqueued);
        return numTimesWorkWasEnqueued < _numTimesWorkWasEnqueuedLastTimeWeStartedProcessing;
    }
}
