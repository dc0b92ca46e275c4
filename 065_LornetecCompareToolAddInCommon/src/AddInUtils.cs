using System;
using System.IO;
using Microsoft.Win32;

namespace Lornetec.CompareTool.AddIn.Common
{
    /// <summary>
    /// Shared helpers for the add-ins: Office start-up timing fixes, per-document temp folders and
    /// registry flags.
    /// </summary>
    public static class AddInUtils
    {
        private const string TempDirName = "LornetecAddIn";
        /// <summary>
        /// Every temp folder made by PreparePathToSaveFile sits under this one root in the user's
        /// temp directory.
        /// </summary>
        public static readonly string TempDirectory = Path.Combine(Path.GetTempPath(), TempDirName);
        public enum VstoOfficeApp
        {
            Outlook,
            Word,
            Excel,
        }

        /// <summary>
        /// Returns true when no exception occurs, even if neither key nor value exists; returns
        /// false on any exception, so callers may ignore the result.
        /// </summary>
        public static bool FixStartupTimes(VstoOfficeApp applicationName)
        {
            try
            {
                // Enum ToString gives the member name, e.g. Word yields
                // "Lornetec.CompareTool.WordAddIn".
                var addInsItemName = "Lornetec.CompareTool." + applicationName + "AddIn";

                // Starting with Office 2013, Word is counting the number of milliseconds each add-in takes to start up and
                // sorting them to find which one last the longest amount of time, and they will then disable the one that
                // takes the longest so as to not take too much time.

                // https://docs.microsoft.com/en-us/visualstudio/vsto/troubleshooting-office-application-level-startup-issues?view=vs-2017
                // https://docs.microsoft.com/en-us/visualstudio/vsto/troubleshooting-addin-slow-start?view=vs-2017
                // --
                /*
                Beginning with the 2013 version of Office, several application-level events in the Application
                and ApplicationEvents_11 interfaces also fire when the application detects that is has
                started up slowly during an earlier session. For example, if the application detects that COM
                add-ins are taking a noticeably long time to initialize, the application enters a protected mode
                to determine which add-in is responsible for slowing down startup. In this mode, the
                StartupBeginSlowly event is raised, other add-ins are disabled (their OnDisconnect event
                methods are raised), and then the Startup and ApplicationEvents_11_Event
                methods are raised for the slow add-in. Any steps taken in these event methods in addition to
                those you normally take to initialize your add-in will slow down start time, but might be necessary
                in the case of certain important tasks.
                */
                // -from docs.microsoft.com
                //
                // This method caps the recorded start-up times for this add-in so it is not flagged as slow.

                //
                // Path: HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\16.0\\{application}\\AddinLoadTimes
                // 

                foreach (var keyValuePair in new[]
                {
                    new { Path = $"Software\\Microsoft\\Office\\16.0\\{applicationName}\\AddinLoadTimes", ValueName = addInsItemName },
                    new { Path = $"Software\\Microsoft\\Office\\16.0\\{applicationName}\\Addins\\{addInsItemName}", ValueName =  "1"}
                })
                {
                    // Opened writable because the value may be rewritten; a missing key is skipped
                    // rather than created.
                    using (var wordLoadTimesKey = Registry.CurrentUser.OpenSubKey(keyValuePair.Path, true))
                    {
                        // Adjusts the binary values that Office writes to the registry for the add-in taking too long to start.

                        if (wordLoadTimesKey == null) continue;
                        var wordLoadTimesValue = wordLoadTimesKey.GetValue(keyValuePair.ValueName);

                        // Takes the timing registry value (byte[] 24)
                        if (wordLoadTimesValue is byte[] array && array.Length == 24)
                        {
                            // makes a copy to write the corrected values into:
                            var fixedByteValue = new byte[24];
                            // The copy keeps every byte not rewritten below, including the first
                            // four, exactly as read.
                            Array.Copy(array, fixedByteValue, 24);

                            bool isFixed = false;
                            // Checks five 4-byte integers at offsets 4, 8, 12, 16 and 20; offset 0
                            // is never read or changed.
                            for (int i = 1; i <= 5; i++)
                            {
                                var position = i * 4;
                                // BitConverter uses machine byte order, little-endian on Windows,
                                // which is the order GetBytes writes back.
                                var lastReadStartupTime = BitConverter.ToInt32(array, position);

                                // If more than the proposed 10 value, we need to adjust to keep Word from removing our add-in at next start-up.
                                if (lastReadStartupTime > 10)
                                {
                                    // Example: a stored 250 at offset 8 becomes 10; values of 10
                                    // or less stay as they are.
                                    BitConverter.GetBytes(10).CopyTo(fixedByteValue, position);
                                    isFixed = true;
                                }
                            }

                            // Writes back binary value only when anything changed.
                            if (isFixed)
                                wordLoadTimesKey.SetValue(keyValuePair.ValueName, fixedByteValue, RegistryValueKind.Binary);
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Does not matter if this succeeds, always continue.
                return false;
            }
        }

        /// <summary>
        /// Example: "quarterly-summary.docx" gives folder "quarterly--docx-" plus six random hex
        /// digits, holding "quarterly-summary.docx". The random folder lets the same file name be
        /// saved repeatedly without collision; the file name itself is kept unchanged.
        /// </summary>
        public static string PreparePathToSaveFile(string fileName)
        {
            var directoryName = $"{Path.GetFileNameWithoutExtension(fileName).Truncate(10)}-{Path.GetExtension(fileName).Replace(".", "")}-{Guid.NewGuid().ToString().Replace("-", "").Truncate(6)}";
            var path = $"{Path.Combine(TempDirectory, directoryName)}";

            // Create directory if not existent
            Directory.CreateDirectory(path);

            return Path.Combine(path, fileName);
        }

        public static bool SetAddinLastLoaded(VstoOfficeApp officeApp, Version runningVersion)
        {
            RegistryKey appKey = null;
            try
            {
                // CreateSubKey creates the key when absent, so a first run needs no installer-made
                // key.
                appKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64)
                    .CreateSubKey($"Software\\Lornetec\\Integrations\\{officeApp}");
                if (appKey == null) return false; // We continue regardless and let installer fix the situation.
                appKey.SetValue("LastLoadedVersion", runningVersion, RegistryValueKind.String);
            }
            catch
            {
                // We continue regardless and let installer fix the situation.
                return false;
            }
            finally
            {
                appKey?.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Check gpo/registry setting: [HKEY_LOCAL_MACHINE\Software\Lornetec\Integrations\Word]"TryRemoveObsoleteContextMenuItems"=dword:00000001
        /// </summary>
        /// <returns>True if button should attempt to remove context menu items from the normal template.</returns>
        public static bool ShouldRemoveObsoleteContextMenuItemsFromNormalTemplate()
        {
            try
            {
                // Read-only lookup; a missing key or value yields null and so false.
                var value = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                    .OpenSubKey($@"Software\Lornetec\Integrations\{VstoOfficeApp.Word}")
                    ?.GetValue("TryRemoveObsoleteContextMenuItems");
                // Only a DWORD of exactly 1 counts; a string "1", a 2, or any other type gives
                // false.
                return value is int intValue && intValue == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null and empty are returned unchanged; otherwise keeps the first maxLength characters.
        /// </summary>
        private static string Truncate(this string value, int maxLength = 30)
        {
            if (string.IsNullOrEmpty(value)) return value;
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
