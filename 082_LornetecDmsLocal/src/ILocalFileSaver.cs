namespace Lornetec.Dms.Local
{
    /// <summary>
    /// A contract for a file saver that handles saving files locally.
    /// </summary>
    public interface ILocalFileSaver
    {
        /// <summary>
        /// Save a file to a location via file dialog selection.
        /// </summary>
        /// <param name="windowTitle">The title of the save file dialog.</param>
        /// <param name="initialFileName">The default file name for the saved file.</param>
        /// <param name="extension">The extension to filter the file dialog on.</param>
        /// <param name="sourceFilePath">The source file to be saved to a new location.</param>
        /// <param name="initialDirectory">The initial directory of the shown dialog.</param>
        /// <param name="isBackgroundJob">Whether the file save job is a background job.</param>
        /// <returns>True if the file was saved, otherwise false.</returns>
        public bool SaveFile(string windowTitle, string initialFileName, string extension, string sourceFilePath, string? initialDirectory = null, bool isBackgroundJob = false);
    }
}
