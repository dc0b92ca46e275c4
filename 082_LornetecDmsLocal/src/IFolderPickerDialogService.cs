namespace Lornetec.Dms.Local
{
    /// <summary>
    /// A presenter contract for showing a folder-only picker dialog.
    /// </summary>
    public interface IFolderPickerDialogService
    {
        /// <summary>
        /// Shows the folder picker dialog.
        /// </summary>
        /// <param name="initialSaveLocation">
        /// An optional starting location for the dialog, which can be a folder or file.
        /// </param>
        /// <returns>
        /// The full path to the selected folder, or an empty string if the dialog was cancelled or failed.
        /// </returns>
        /// <remarks>
        /// This API will not create the last used directory if it no longer exists.
        /// </remarks>
        public string Show(string? initialSaveLocation = null);
    }
}
