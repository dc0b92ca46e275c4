namespace Lornetec.CompareTool.SimpleCefsWindow
{
    /// <summary>
    /// Abstraction for opening a modal dialog that hosts a Chromium (CEF) view.
    /// </summary>
    public interface ICefDialogService
    {
        /// <summary>
        /// Opens an in-memory HTML string in a new modal CEF dialog.
        /// Returns true if the dialog result was Success.
        /// </summary>
        bool LaunchHtml(string html);

        /// <summary>
        /// Opens a URL in a new modal CEF dialog.
        /// Returns true if the dialog result was Success.
        /// </summary>
        bool LaunchUrl(string url);
    }
}
