/*
 * Shows modal message dialogs for callers: each public method builds a
 * CustomDialogServiceWindowViewModel with the buttons, icon and texts it needs, creates a topmost
 * window for it and blocks in ShowDialog until it closes. The work is passed through the
 * dispatcher wrapper and done under a shared lock, which stays held for the whole time a dialog is
 * open. The view model's close event is wired to the window's CloseWindow, and OnWindowClosed
 * clears the reference to the current window. Question dialogs return the user's answer and can
 * run a not-show-again callback.
 */
using System;
using System.Windows;
using Lornetec.Utilities.NetFramework.Windows;
using log4net;
using Lornetec.ExceptionHandling;
using Lornetec.CompareTool;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.CustomControls.Dialog
{
    public class CustomDialogService : IDialogService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CustomDialogService));

        private readonly IDispatcherWrapper _dispatcherWrapper;

        private readonly IWindowConfigurationProvider _windowConfigurationProvider;

        private readonly IDesktopSettingsProvider _desktopSettingsProvider;

        /// <summary>
        /// The window currently shown, or null after it closed; each new dialog replaces it.
        /// </summary>
        private CustomDialogServiceWindow _dialogWindow;

        /// <summary>
        /// Shared by every dialog path, so a caller on another thread waits here while a dialog is
        /// open.
        /// </summary>
        private readonly object _lock = new object();

        public CustomDialogService(IDispatcherWrapper dispatcherWrapper, IWindowConfigurationProvider windowConfigurationProvider, IDesktopSettingsProvider desktopSettingsProvider)
        {
            _dispatcherWrapper = dispatcherWrapper;
            _windowConfigurationProvider = windowConfigurationProvider;
            _desktopSettingsProvider = desktopSettingsProvider;
        }

        public void Info(string msg, Type parentType = null)
        {
            DialogServiceCore(msg, MessageBoxImage.Information, parentType);
        }

        public void Error(string msg, Type parentType = null)
        {
            DialogServiceCore(msg, MessageBoxImage.Error, parentType);
        }

        public void Warn(string msg, Type parentType = null)
        {
            DialogServiceCore(msg, MessageBoxImage.Warning, parentType);
        }

        public bool? AskYesNoQuestion(string msg, Type parentType = null, string okButtonText = null, string noButtonText = null, Action<bool?> onNotShowAgainFunction = null, string notShowAgainCustomMsg = null, string helpArtUrl = null)
        {
            return _dispatcherWrapper.Run(() =>
            {
                lock (_lock)
                {
                    // The not-show-again checkbox is requested only when a callback was supplied.
                    var viewModel = new CustomDialogServiceWindowViewModel(MessageBoxButton.YesNo, MessageBoxImage.Question, msg, _windowConfigurationProvider, _desktopSettingsProvider, okButtonText, noButtonText, onNotShowAgainFunction != null, notShowAgainCustomMsg, helpArtUrl);
                    _dialogWindow = CreateDialogWindow(viewModel, parentType);
                    viewModel.CloseWindowEventHandler += this._dialogWindow.CloseWindow;
                    _dialogWindow.Closed += OnWindowClosed;
                    // Blocks until the dialog closes, so IsAccepted and NotShowAgain hold their
                    // final values when read below.
                    _dialogWindow.ShowDialog();
                    if (viewModel.NotShowAgain && onNotShowAgainFunction != null)
                    {
                        try
                        {
                            // Callback errors are logged and swallowed, so the answer is still
                            // returned to the caller.
                            onNotShowAgainFunction.Invoke(viewModel.IsAccepted);
                        }
                        catch (Exception e)
                        {
                            _log.Error("Unable to complete on not show again action.", e);
                        }
                    }

                    return viewModel.IsAccepted;
                }
            });
        }

        public void Warn(string msg, Action<bool?> onNotShowAgainFunction)
        {
            _dispatcherWrapper.Run(() =>
            {
                lock (_lock)
                {
                    // Unlike the plain Warn, this always requests the not-show-again option, with
                    // an OK button only.
                    var viewModel = new CustomDialogServiceWindowViewModel(MessageBoxButton.OK, MessageBoxImage.Warning, msg, _windowConfigurationProvider, _desktopSettingsProvider, null, null, true, null, null);
                    _dialogWindow = CreateDialogWindow(viewModel, null);
                    viewModel.CloseWindowEventHandler += this._dialogWindow.CloseWindow;
                    _dialogWindow.Closed += OnWindowClosed;
                    _dialogWindow.ShowDialog();
                    if (viewModel.NotShowAgain && onNotShowAgainFunction != null)
                    {
                        try
                        {
                            onNotShowAgainFunction.Invoke(viewModel.IsAccepted);
                        }
                        catch (Exception e)
                        {
                            _log.Error("Unable to complete on not show again action.", e);
                        }
                    }
                }
            });
        }

        public void Error(string msg, string helpArtUrl)
        {
            _dispatcherWrapper.Run(() =>
            {
                // DialogServiceCore also passes its work through the dispatcher wrapper, so that
                // call is nested inside this one.
                DialogServiceCore(msg, MessageBoxImage.Error, helpArtUrl: helpArtUrl);
            });
        }
        
        private void DialogServiceCore(string msg, MessageBoxImage type, Type parentType = null, string helpArtUrl = null)
        {
            _dispatcherWrapper.Run(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        var viewModel = new CustomDialogServiceWindowViewModel(MessageBoxButton.OK, type, msg, _windowConfigurationProvider, _desktopSettingsProvider, null, null, false, null, helpArtUrl);
                        _dialogWindow = CreateDialogWindow(viewModel, parentType);
                        viewModel.CloseWindowEventHandler += this._dialogWindow.CloseWindow;
                        _dialogWindow.Closed += OnWindowClosed;
                        _dialogWindow.ShowDialog();
                    }
                    catch (Exception e)
                    {
                        // Failures are logged and handed to the shared exception handler instead
                        // of reaching the caller.
                        _log.Error(e);
                        ExceptionsPubSub.Instance.RequestHandling(e);
                    }
                }
            });

            // Tracked after the dispatcher call returns, including when showing the dialog failed,
            // because the catch above swallows errors.
            var loggingModel = LoggingDtoBuilder.BuildForDialogShown(type.ToString());
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingModel);
        }

        private static CustomDialogServiceWindow CreateDialogWindow(CustomDialogServiceWindowViewModel customDialogWindowViewModel, Type parentType = null)
        {
            var customWindow = new CustomDialogServiceWindow
            {
                DataContext = customDialogWindowViewModel,
                ShowInTaskbar = false,
                Topmost = true
            };

            // The parent type goes in a one-element collection; a null parentType still yields one
            // element, which is null.
            WindowDialogHelper.SetWindowStartupLocation(customWindow, [parentType]);

            return customWindow;
        }

        /// <summary>
        /// Unsubscribes from the window held in _dialogWindow and drops the reference; every path
        /// subscribes once before ShowDialog.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs a)
        {
            if (_dialogWindow != null)
            {
                _dialogWindow.Closed -= OnWindowClosed;
            }

            _dialogWindow = null;
        }
    }
}
