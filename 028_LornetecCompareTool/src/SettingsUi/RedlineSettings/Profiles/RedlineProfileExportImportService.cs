using System;
using System.Windows.Forms;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles
{
    /// <summary>
    /// A class that handles loading profiles from files. 
    /// </summary>
    public class RedlineProfileExportImportService
    {
        /// <summary>
        /// Method that handles loading a JSON file into a valid profile.
        /// </summary>
        /// <returns>Returns a <see cref="LoadedProfile" /> for the imported profile, or null if cancelled.</returns>
        public LoadedProfile LoadFile()
        {
            var defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var filter = "JSON file|*.json";

            using (var fileDialog = new OpenFileDialog() { InitialDirectory = defaultPath, Filter = filter })
            {
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Reads the whole file as text; the content is not checked to be a valid
                    // profile here.
                    var fileContent = System.IO.File.ReadAllText(fileDialog.FileName);
                    // The file name without ".json" becomes the profile name, so "Legal.json"
                    // imports as "Legal".
                    var profileName = System.IO.Path.GetFileNameWithoutExtension(fileDialog.FileName);

                    return new LoadedProfile(fileContent, profileName);
                }
            }

            // Null means the dialog was cancelled or closed.
            return null;
        }

        /// <summary>
        /// Method to handle saving profile to a file.
        /// </summary>
        /// <param name="profileName">Profile name for which we want to export the profile.</param>
        /// <param name="content">Content to be saved.</param>
        /// <returns>Returns false if save operation was cancelled.</returns>
        public bool SaveFile(string profileName, string content)
        {
            // IntPtr.Zero gives the dialog no owner window; the suggested file name is the profile
            // name plus ".json".
            var path = Utils.GetSavePathUsingDialog(IntPtr.Zero, Lornetec.Culture.Settings.Redline_Menu_ExportProfile, $"{profileName}.json", "json");
            if (path is null)
            {
                return false;
            }

            // Overwrites any existing file at the chosen path.
            System.IO.File.WriteAllText(path, content);
            return true;
        }
    }
}
