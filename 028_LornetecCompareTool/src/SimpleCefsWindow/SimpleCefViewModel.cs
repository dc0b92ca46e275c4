using System;
using Lornetec.CompareTool.CustomControls;
using Lornetec.WPF;

namespace Lornetec.CompareTool.SimpleCefsWindow;

public class SimpleCefViewModel : LornetecViewModelBase
{
    private bool _isAccepted;

    /// <summary>
    /// A public field rather than an event, so the service can assign or combine handlers directly.
    /// </summary>
    public EventHandler? CloseWindowEventHandler;

    /// <summary>
    /// Accept command
    /// </summary>
    public SafeCommand AcceptCommand => new SafeCommand(_ => AcceptCommandExecute(), _ => true);

    /// <summary>
    /// Cancel command
    /// </summary>
    public SafeCommand CancelCommand => new SafeCommand(_ => Close(), _ => true);

    /// <summary>
    /// Flag setting whether the user accepted (True) or cancelled (False)
    /// </summary>
    public bool IsAccepted => _isAccepted;

    public SimpleCefViewModel(IWindowConfigurationProvider windowConfigurationProvider) : base(windowConfigurationProvider)
    {
    }

    /// <summary>
    /// Executes accept command
    /// </summary>
    private void AcceptCommandExecute()
    {
        // Set before closing so the caller reading IsAccepted after ShowDialog sees true.
        _isAccepted = true;
        Close();
    }

    /// <summary>
    /// Closes window
    /// </summary>
    private void Close()
    {
        // Throws if no window subscribed; the dialog service always wires this before showing.
        CloseWindowEventHandler!(this, EventArgs.Empty);
    }
}
