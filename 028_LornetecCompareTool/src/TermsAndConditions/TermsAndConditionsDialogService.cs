/*
 * Shows the terms-and-conditions window at most once at a time and reports when the user accepts.
 * Under a lock, Launch sets a showing flag and converts the Markdown terms file with Markdig. It
 * inserts the result into an HTML template, then creates the view model and window through the
 * dispatcher. When the window closes, OnDialogClosed raises OnUserAcceptedTheTerms if the view
 * model was accepted. It then clears the window, view model and flag so a later Launch can show
 * the terms again.
 */
using System;
using System.IO;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetFramework.Windows;
using Markdig;

namespace Lornetec.CompareTool.TermsAndConditions;

public class TermsAndConditionsDialogService : ITermsAndConditionsDialogService
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly IDialogService _dialogService;
    private readonly object _uiAccessLock;
    private readonly IWindowConfigurationProvider _windowConfigurationProvider;
    private bool _termsAndConditionsAreShowing;
    private TermsAndConditionsViewModel? _linkedViewModel;
    private TermsAndConditionsWindow? _window;

    public TermsAndConditionsDialogService(IDispatcherWrapper dispatcherWrapper, IDialogService dialogService, IWindowConfigurationProvider windowConfigurationProvider)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _dialogService = dialogService;
        _windowConfigurationProvider = windowConfigurationProvider;
        _uiAccessLock = new();
    }

    public event EventHandler? OnUserAcceptedTheTerms;

    public void Launch()
    {
        lock (_uiAccessLock)
        {
            // A second Launch while the window is open returns without reading files or opening
            // another window.
            if (_termsAndConditionsAreShowing)
            {
                return;
            }
                
            _termsAndConditionsAreShowing = true;
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "T&C.md");
            string htmlFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "T&C.html");
            string markDownString = File.ReadAllText(filePath);
            string html = File.ReadAllText(htmlFilePath);
            string htmlContent = Markdown.ToHtml(markDownString);
            // Every "{0}" in the template is replaced with the converted terms HTML.
            string? param= html.Replace("{0}", htmlContent);
            _dispatcherWrapper.Run(()=> ShowDialog(param));
        }
    }

    private void ShowDialog(string param)
    {
        _linkedViewModel = new TermsAndConditionsViewModel(_dialogService,_windowConfigurationProvider);
        _window = new TermsAndConditionsWindow(param) { DataContext = _linkedViewModel };
        // Links the view model's close request to the window, so accepting or a confirmed decline
        // closes it.
        _linkedViewModel.CloseWindowEventHandler += _window.CloseWindow;
        _window.Show();
        _window.Closed += OnDialogClosed;
    }

    private void OnDialogClosed(object? sender, EventArgs e)
    {
        lock (_uiAccessLock)
        {
            if (_window is not null)
            {
                _window.Closed -= OnDialogClosed;
            }

            if (_linkedViewModel?.IsAccepted ?? false)
            {
                OnUserAcceptedTheTerms?.Invoke(this, EventArgs.Empty);
            }

            _window = null;
            _linkedViewModel = null;
            _termsAndConditionsAreShowing = false;
        }
    }
}
