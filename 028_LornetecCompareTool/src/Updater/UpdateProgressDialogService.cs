/*
 * Shows a modal update-progress window for a VelopackUpdater, bound to a new view model, through
 * the dispatcher wrapper. The window closes when the view model raises its close event. The window
 * and view model live in fields shared by creation and closing, so a second call replaces the
 * first call's references.
 */
using System;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Updater
{
    public class UpdateProgressDialogService : IUpdateProgressDialogService
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IWindowConfigurationProvider _windowConfigurationProvider;
        private UpdateProgressWindow _window;
        private UpdateProgressWindowViewModel _viewModel;

        public UpdateProgressDialogService(IDispatcherWrapper dispatcherWrapper, IWindowConfigurationProvider windowConfigurationProvider) 
        {
            _dispatcherWrapper = dispatcherWrapper;
            _windowConfigurationProvider = windowConfigurationProvider;
        }

        public void UpdateAndRestart(VelopackUpdater updater, Type parentWindowType = null)
        {
            _dispatcherWrapper.Run(() => {
                _window = new UpdateProgressWindow();
                _viewModel = CreateViewModel(updater, _windowConfigurationProvider);

                _window.DataContext = _viewModel;

                if (parentWindowType != null)
                {
                    WindowDialogHelper.SetWindowStartupLocation(_window, parentWindowType);
                }

                // Subscribed before UpdateInit, so a close raised during initialisation is
                // handled.
                _viewModel.CloseWindowEventHandler += CloseWindow;

                _viewModel.UpdateInit();
                // ShowDialog blocks this callback until DisposeAndClose closes the window.
                _window.ShowDialog();
            });
        }

        private void CloseWindow(object sender, EventArgs e)
        {
            // Closing goes through the same dispatcher wrapper that created the window.
            _dispatcherWrapper.Run(DisposeAndClose);
        }

        private static UpdateProgressWindowViewModel CreateViewModel(VelopackUpdater updater, IWindowConfigurationProvider windowConfigurationProvider) 
            => new UpdateProgressWindowViewModel(updater, windowConfigurationProvider);

        private void DisposeAndClose()
        {
            // The view model is disposed before the window closes; only _window is cleared
            // afterwards.
            _viewModel?.Dispose();
            _window?.Close();
            _window = null;
        }
    }
}
