using System;
using Lornetec.Culture;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Declarative wrapper for <see cref="IBrowserTabService"/> because the tab-opening methods
/// should nevver escape exceptions. However, the cost of this isn't zero - wrap only what you can
/// satisfy the guarantee of this method class (no escaping exceptions).
/// </summary>
internal static class BrowserTabGuard
{
    public static void Run(Action open, IDialogService dialogs)
    {
        try
        {
            // Any exception from opening is swallowed here, so callers never see a failure.
            open();
        }
        catch (Exception ex)
        {
            // The error is reported before the dialog, so it is logged even if showing the dialog
            // fails.
            ExceptionsPubSub.Instance.RequestHandling(ex);
            dialogs.Error(Messages.Error_InitializeUIFailed);
        }
    }
}
