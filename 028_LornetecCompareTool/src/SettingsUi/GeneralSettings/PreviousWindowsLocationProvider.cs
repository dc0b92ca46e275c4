using System;
using System.IO;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Local;

namespace Lornetec.CompareTool.SettingsUi.GeneralSettings
{
    /// <summary>
    /// Store and retrieve the path of the most recently user visited local folder.
    /// </summary>
    public class PreviousWindowsLocationProvider : IPreviousWindowsLocationProvider
    {
        public string PreviousLocation
        {
            get
            {
                // Returns the stored folder only when it still exists; otherwise null, so the
                // caller falls back to a default location.
                return GetAccessiblePath(FeatureConfigurationRegistry.WindowsSavePreviousLocation.Value);
            }
            set
            {
                FeatureConfigurationRegistry.WindowsSavePreviousLocation.Value = value;
            }
        }

        private string GetAccessiblePath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    return path;
                }
                
                string pathRoot = Path.GetPathRoot(path);

                // A path that no longer exists on a ready or local drive also ends up returning
                // null below; this check only shortcuts the disconnected network drive case.
                if (IsDriveNotAvailable(pathRoot))
                {
                    return null;
                }
            }
            catch(Exception)
            {
                //some odd exception happened, doubt there's any action we can take,
                //return null to fallback to a default location.
            }

            return null;
        }

        /// <summary>
        /// Any failure building DriveInfo (for example a null or invalid root) counts as available,
        /// so the caller just returns null.
        /// </summary>
        private bool IsDriveNotAvailable(string driveLetter)
        {
            try
            {
                var driveInfo = new DriveInfo(driveLetter);
                return (driveInfo.DriveType == DriveType.Network) && (!driveInfo.IsReady);
            }
            catch
            {
                return false;
            }
        }
    }
}
