namespace Lornetec.Sweeper.UI.Shell.Dms.Dialogs;

/// <summary>
/// The single WebView-to-host bridge, registered once per dialog.
/// </summary>
/// <remarks>
/// JavaScript calls <c>window.lornetecDialogBridge.post(json)</c> with a JSON string.
///
/// <para>There is deliberately no result-specific method: completion is a
/// message like any other, so adding a dialog never means adding a bridge
/// method the bootstrap can reach without going through
/// <see cref="Dialogs.DialogMessagePolicy"/>.</para>
/// </remarks>
public sealed class DialogBridge
{
    public const string ObjectName = "lornetecDialogBridge";

    private readonly Action<string> _onMessage;

    /// <summary>
    /// Internal so only the host can bind the handler; script gets only Post.
    /// </summary>
    internal DialogBridge(Action<string> onMessage)
    {
        _onMessage = onMessage;
    }

    /// <summary>Post any JSON object from the dialog to the host.</summary>
    public void Post(string json) => _onMessage(json);
}
