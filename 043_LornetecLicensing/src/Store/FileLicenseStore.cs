using System;
using System.IO;
using System.Text;

namespace Lornetec.Licensing.Store
{
    internal sealed class FileLicenseStore : ILicenseStore
    {
        private IPersistentLicensePathProvider _persistentLicensePathProvider;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FileLicenseStore));

        /// <summary>
        /// How many times <see cref="Save"/> attempts the final swap before giving up.
        /// </summary>
        internal const int ReplaceAttempts = 5;

        /// <summary>
        /// How long <see cref="Save"/> waits between retries - a brief, transient sharing
        /// conflict clears in milliseconds, so this gives it several chances within well
        /// under a second.
        /// </summary>
        internal static readonly TimeSpan ReplaceRetryDelay = TimeSpan.FromMilliseconds(50);

        public FileLicenseStore(IPersistentLicensePathProvider persistentLicensePathProvider)
        {
            _persistentLicensePathProvider = persistentLicensePathProvider;
        }

        public string Load()
        {
            var licenseFileLocation = _persistentLicensePathProvider.GetPath();
            Log.Debug("License file location has been resolved to [" + licenseFileLocation + "]");

            try
            {
                // Read only, sharing read, write and delete, so a concurrent writer or
                // replacer does not make the read fail.
                using (var fs = new FileStream(licenseFileLocation, FileMode.Open, FileAccess.Read,
                                                FileShare.Read | FileShare.Write | FileShare.Delete))
                using (var sr = new StreamReader(fs, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                Log.Info("No license file found.");
                return null;
            }
        }

        public void Save(string json)
        {
            var licensePath = _persistentLicensePathProvider.GetPath();
            // A fresh GUID per save keeps two concurrent saves from sharing a temporary file, and
            // putting it beside the licence keeps the swap on one volume.
            string tempPath = $"{licensePath}.{Guid.NewGuid():N}.tmp";

            try
            {
                File.WriteAllText(tempPath, json, Encoding.UTF8);
                // Writing the temporary file first means a failed write leaves the old licence
                // untouched; readers see either the old file or the new one whole.
                ReplaceOrMove(tempPath, licensePath);
            }
            finally
            {
                // A no-op after a successful move, so it tidies only the failure paths -
                // a full disk, say.
                File.Delete(tempPath);
            }
        }

        /// <summary>
        /// Swaps the temporary file into place, retrying only when the failure looks transient.
        /// </summary>
        private static void ReplaceOrMove(string tempPath, string licensePath)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    // File.Replace needs an existing destination, so the first save moves instead.
                    // If the file is deleted between the check and the replace, the replace throws
                    // and is not retried.
                    if (File.Exists(licensePath))
                    {
                        File.Replace(tempPath, licensePath, null);
                    }
                    else
                    {
                        File.Move(tempPath, licensePath);
                    }

                    return;
                }
                catch (IOException ex) when (attempt < ReplaceAttempts && IsTransientSharingConflict(ex))
                {
                    Log.Warn($"Could not replace the license file (attempt {attempt}), retrying: {ex.Message}");
                    System.Threading.Thread.Sleep(ReplaceRetryDelay);
                }
            }
        }

        /// <summary>
        /// True for a sharing or lock violation, and for File.Replace failing to
        /// remove the replaced file or move the replacement. Anything else, access
        /// denied included, throws at once.
        /// </summary>
        private static bool IsTransientSharingConflict(IOException ex)
        {
            // These are Win32 errors wrapped as HRESULTs with the 0x8007 prefix; other platforms
            // report other codes, so there nothing is retried.
            int code = ex.HResult;

            return code == unchecked((int)0x80070020)   // ERROR_SHARING_VIOLATION
                || code == unchecked((int)0x80070021)   // ERROR_LOCK_VIOLATION
                || code == unchecked((int)0x80070497)   // ERROR_UNABLE_TO_REMOVE_REPLACED
                || code == unchecked((int)0x80070498);  // ERROR_UNABLE_TO_MOVE_REPLACEMENT
        }

        /// <summary>
        /// A missing file is not an error for File.Delete, and any other failure is logged and
        /// swallowed, so Remove never throws.
        /// </summary>
        public void Remove()
        {
            var licensePath = _persistentLicensePathProvider.GetPath();
            try
            {
                File.Delete(licensePath);
            }
            catch (Exception ex)
            {
                Log.Error("Could not delete the license file.", ex);
            }
        }
    }
}
