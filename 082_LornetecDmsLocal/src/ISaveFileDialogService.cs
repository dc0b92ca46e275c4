namespace Lornetec.Dms.Local
{
    /// <summary>
    /// An interface that can be used to present an operating system file dialog in generic C#.
    /// </summary>
    public interface ISaveFileDialogService
    {
        /// <summary>
        /// Gets the path to a file from a save file dialog. Useful for file saving scenarios in generic C#.
        /// </summary>
        /// <param name="windowTitle">
        /// The title of the save file dialog.
        /// </param>
        /// <param name="initialFilename">
        /// The default file name for the saved file.
        /// </param>
        /// <param name="forceExtension">
        /// The extension to filter the file dialog on.
        /// </param>
        /// <param name="initialDirectory">
        /// An optional parameter for the initial directory of the shown dialog. Defaults to null.
        /// </param>
        /// <param name="preferForegroundActivation">
        /// Whether or not to prefer activating the file dialog as the foreground window for this application on show.
        /// </param>
        /// <returns>A string of the absolute path where a user expects a file to be saved at, or an empty string if a user cancels their dialog or an error occurs.</returns>
        /// <exception cref="Exception">throws on any other exception from the dialog to be handled by the caller.</exception>
        public string GetPathFromDialog(string windowTitle, string initialFilename, string forceExtension, string? initialDirectory = null, bool preferForegroundActivation = false);
    }
}
