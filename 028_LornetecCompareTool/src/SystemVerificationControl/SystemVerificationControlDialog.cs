/*
 * Opens the system verification window through the dispatcher wrapper. Each window gets a view
 * model from the injected factory and is positioned relative to the optional owner type before it
 * is shown modelessly.
 */
using System;
using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.SystemVerificationControl;

public class SystemVerificationControlDialog
{
    private readonly SystemVerificationControlViewModel.Factory _viewModelFactory;
    private readonly IDispatcherWrapper _dispatcherWrapper;

    public SystemVerificationControlDialog(SystemVerificationControlViewModel.Factory viewModelFactory, IDispatcherWrapper dispatcherWrapper)
    {
        _viewModelFactory = viewModelFactory;
        _dispatcherWrapper = dispatcherWrapper;
    }

    public void Show(Type? ownerWindow = null)
    {
        _dispatcherWrapper.Run(() =>
        {
            // Each Show call builds a fresh window and view model, so repeated calls open separate
            // windows.
            SystemVerificationWindow systemVerificationWindow = new() { DataContext = _viewModelFactory() };
            WindowDialogHelper.SetWindowStartupLocation(systemVerificationWindow, ownerWindow);
            systemVerificationWindow.Show();
        });
    }
}
