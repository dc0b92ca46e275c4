/*
 * Shows a modal comparison error dialog through the dispatcher wrapper and configures one shared
 * view model before each showing. Open, ShowComparisonDialogError and Error drop the result, while
 * AskYesNo switches the view model into its Yes flow and returns the user's choice. Each showing
 * builds a new window, stores it in _comparisonWindow, wires the view model's close event to it
 * and waits in ShowDialog. The Closed handler detaches itself and clears the field, and any
 * exception is logged, passed to the shared exception pub/sub and turned into false.
 */
using System;
using System.Reflection;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.HelpSection;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;

namespace Lornetec.CompareTool.CustomControls.Dialog;

public class ComparisonErrorDialogService : IDialog
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly ComparisonErrorDialogViewModel _comparisonErrorDialogViewModel;
    /// <summary>
    /// The logger is named after the declaring type of the static initializer, found by reflection.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(
        MethodBase.GetCurrentMethod()!.DeclaringType!
    );
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private ComparisonErrorDialog? _comparisonWindow;

    public ComparisonErrorDialogService(
        IDispatcherWrapper dispatcherWrapper,
        ComparisonErrorDialogViewModel comparisonErrorDialogViewModel,
        IDesktopSettingsProvider desktopSettingsProvider)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _comparisonErrorDialogViewModel = comparisonErrorDialogViewModel;
        _desktopSettingsProvider = desktopSettingsProvider;
    }

    /// <summary>
    /// Opens the comparison error dialog on the Dispatcher thread.
    /// </summary>
    public void Open(
        string title,
        string? subtitle,
        string content,
        string cancelBtnText,
        bool exportLogsBtnVisibility,
        string? supportUrlText,
        string? supportArticleRecommendationText,
        string? helpArtUrl,
        (string? original, string? modified)? files = null)
    {
        _dispatcherWrapper.Run(
            () => ShowComparisonErrorDialog(
                title, subtitle, content, cancelBtnText, exportLogsBtnVisibility, supportArticleRecommendationText, supportUrlText, helpArtUrl, files: files)
        );
    }

    /// <summary>
    /// Opens the same chrome as <see cref="Open"/> but renders Yes/Cancel buttons and
    /// blocks the calling thread until the user picks one. Returns true when the user
    /// clicked Yes, false otherwise.
    /// </summary>
    public bool AskYesNo(
        string title,
        string? subtitle,
        string content,
        string? supportArticleRecommendationText,
        string? supportUrlText,
        string cancelBtnText,
        bool exportLogsBtnVisibility,
        string yesButtonContent,
        string? helpArtUrl)
    {
        // Returns what the dispatched call yields: true only for Yes, and false when IsAccepted is
        // false or null or when showing the dialog fails.
        return _dispatcherWrapper.Run(
            () => ShowComparisonErrorDialog(
                title,
                subtitle,
                content,
                cancelBtnText,
                exportLogsBtnVisibility,
                supportArticleRecommendationText,
                supportUrlText,
                helpArtUrl,
                isYesFlow: true,
                yesBtnText: yesButtonContent)
        );
    }

    private bool ShowComparisonErrorDialog(
        string title,
        string? subtitle,
        string content,
        string cancelBtnText,
        bool exportLogsBtnVisibility,
        string? supportArticleRecommendationText,
        string? supportUrlText,
        string? helpArtUrl,
        bool isYesFlow = false,
        string? yesBtnText = null,
        (string? original, string? modified)? files = null)
    {
        try
        {
            // Open and Error pass no Yes text, so the shared localized Yes label fills in.
            yesBtnText ??= Culture.Shared.Yes;
            _comparisonWindow = new ComparisonErrorDialog
            {
                DataContext = _comparisonErrorDialogViewModel,
            };
            WindowDialogHelper.SetWindowStartupLocation(_comparisonWindow);

            
            // Configure runs before ShowDialog so that the shared view model already holds this
            // call's texts, buttons and files when the window binds to it.
            _comparisonErrorDialogViewModel.Configure(
                title,
                subtitle,
                content,
                cancelBtnText,
                exportLogsBtnVisibility,
                isYesFlow,
                supportArticleRecommendationText,
                supportUrlText, 
                yesBtnText,
                helpArtUrl,
                files
            );

            // Lets the view model close this window instance by raising its close event.
            _comparisonErrorDialogViewModel.CloseWindowEventHandler += _comparisonWindow.CloseWindow;
            _comparisonWindow.Closed += OnComparisonWindowClosed;
            _comparisonWindow.Topmost = true;
            // ShowDialog is modal, so execution waits here until the window closes and then reads
            // the view model's answer, where null counts as No.
            _comparisonWindow.ShowDialog();
            
            return _comparisonErrorDialogViewModel.IsAccepted ?? false;
    
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
            // After logging, the exception goes to the shared handler instead of propagating, and
            // control falls through to return false.
            ExceptionsPubSub.Instance.RequestHandling(ex);
        }
        
        return false;
    }
    
    private void OnComparisonWindowClosed(object? sender, EventArgs e)
    {
        // Detaches through the stored field rather than the sender, then clears the field so that
        // no closed window stays referenced.
        if (_comparisonWindow != null)
        {
            _comparisonWindow.Closed -= OnComparisonWindowClosed;
        }

        _comparisonWindow = null;
    }

    public void ShowComparisonDialogError((string? original, string? modified)? files = null)
    {
        // The defaults are the generic error text, a privacy-policy link with its see-more prompt,
        // and no subtitle.
        string errorMsg = Messages.ComparisonError_Content_Default;
        var secondaryUrlSupportText = Messages.ComparisonError_PrivacyPolicy;
        var helpArticleRecommendationText = Messages.ComparisonError_SeeMoreText;
        string? subtitle = null;
        
        var helpArtUrl = HelpArticleProvider.Current[HelpArticleKey.PrivacyPolicy];
        // A non-blank custom message from desktop settings replaces the default text and removes
        // both support texts and the help link, while a whitespace-only value such as "  " keeps
        // the defaults.
        if (!string.IsNullOrWhiteSpace(_desktopSettingsProvider.CustomCompareErrorMessage))
        {
            secondaryUrlSupportText = null;
            helpArticleRecommendationText = null;
            helpArtUrl = null;
            errorMsg = _desktopSettingsProvider.CustomCompareErrorMessage;
        }

        // Desktop settings decide whether the export-logs button is shown.
        var exportLogsBtnVisibility = _desktopSettingsProvider.CompareErrorWindowAllowsToEmailLogs;

        Open(
            Messages.ComparisonError_Title_UnableToComplete,
            subtitle,
            errorMsg,
            Culture.Shared.Close,
            exportLogsBtnVisibility,
            secondaryUrlSupportText,
            helpArticleRecommendationText,
            helpArtUrl,
            files);
    }

    /// <summary>
    /// Shows a generic error with the given message, the export-logs button always on and a
    /// knowledge-base link to the help page, and drops the result.
    /// </summary>
    public void Error(string message)
    {
        _dispatcherWrapper.Run(() => ShowComparisonErrorDialog(
            Messages.Error_Generic_SomethingWentWrong,
            null,
            message,
            Culture.Shared.Close,
            true,
            Messages.Help_FindOutMorePrefix,
            Messages.Help_KnowledgeBase,
            HelpArticleProvider.Current[HelpArticleKey.HelpPage]));
    }
}
