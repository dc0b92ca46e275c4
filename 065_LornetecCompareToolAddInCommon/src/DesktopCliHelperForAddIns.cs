using System;
using System.IO;
using System.Linq;
using log4net;

namespace Lornetec.CompareTool.AddIn.Common
{
    /// <summary>
    /// Passes input documents to existing windows instance if there is one.
    /// </summary>
    public class DesktopCliHelperForAddIns
    {
        /// <summary>
        /// Every message from this class is tagged with this source, whichever Office application
        /// calls it.
        /// </summary>
        private const string Source = "outlook";

        public static void OpenDocuments(System.Collections.Generic.IEnumerable<string> files) =>
            Send(Lornetec.Utilities.NetStandard.Ipc.LornetecIpcUri.CompareFiles(files, Source));

        public static void OneClickDocuments(System.Collections.Generic.IEnumerable<string> files) =>
            Send(Lornetec.Utilities.NetStandard.Ipc.LornetecIpcUri.OneClickFiles(files, Source));

        public static void OpenEmptyWindow() =>
            DesktopProtocolLauncher.Launch($"lornetec://?source={Source}");

        public static void SendTextToDesktop(string selectedText)
        {
            // Each call gets its own random folder, so repeated sends never overwrite an earlier
            // text file.
            var path = AddInUtils.PreparePathToSaveFile("textInput.txt");
            // Write failures propagate to the caller, and nothing is sent in that case.
            File.WriteAllText(path, selectedText);
            Send(Lornetec.Utilities.NetStandard.Ipc.LornetecIpcUri.PreviewTextFile(path));
        }

        private static void Send(Uri message) => DesktopProtocolLauncher.Launch(message);

        /// <summary>
        /// Null gives an empty string; other input can also end up empty, e.g. "..." after trimming
        /// dots.
        /// </summary>
        public static string ConvertToFilename(string filename)
        {
            /* Returns a sanitised filename.
             Sanitises the filename by: replacing invalid characters, removing trailing spaces and fullstops,
             ensuring the filename doesn't use a reserved device name and ensuring the filename isn't over 223 chars.
             Adheres to naming conventions outlined by Microsoft. http://msdn.microsoft.com/en-gb/library/aa365247.aspx */

            if (filename is null)
                return string.Empty;

            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            var semicolon = ";";

            // Concatenate lists of banned characters and replace all occurrences with an underscore.
            foreach (char character in invalidFileNameChars.Concat(semicolon.Concat(Enumerable.Range(0, 32).Select(i => (char)i))))
                filename = filename.Replace(character, '_');

            // Precaution to stop potential exceptions for filename strings that consist entirely of spaces.
            filename = filename.Trim(' ');

            // Check for trailing full stops which can cause issues for the Windows file system.
            while (filename.EndsWith("."))
                filename = filename.TrimEnd('.');

            // Windows file system does not permit filenames to use reserved device names, or reserved device names with numbers.
            var reservedDeviceNames = new[] { "CON", "PRN", "AUX", "NUL" };
            // {0} is filled with 1 to 9 below, giving COM1 to COM9 and LPT1 to LPT9.
            var reservedDeviceNamesWithNumbers = new[] { "COM{0}", "LPT{0}" };

            // Check if we have any names that are going to cause issues.
            if (reservedDeviceNames.Contains(filename, StringComparer.OrdinalIgnoreCase))
                filename = "_" + filename;

            // Check any names that are going to cause issues because they contain a number on the end.
            foreach (var reservedDeviceName in reservedDeviceNamesWithNumbers)
            {
                // COM0 and LPT0 are not checked; the break stops after one prefix per pattern.
                for (int i = 1; i <= 9; i++)
                {
                    var reservedDeviceNameCheckString = string.Format(reservedDeviceName, i);
                    if (string.Equals(filename, reservedDeviceNameCheckString, StringComparison.OrdinalIgnoreCase))
                    {
                        filename = "_" + filename;
                        break;
                    }
                }
            }

            // Truncate the file name if it's too long.
            if (filename.Length > 223)
                filename = filename.Substring(0, 223);

            return filename;
        }

        public static bool IsSelectedTextValid(string selectedText)
        {
            // At least three characters are needed: "ab" is rejected, while "abc" is accepted.
            int maxLength = 2; // arbitrary
            return !string.IsNullOrEmpty(selectedText) && selectedText.Length > maxLength;
        }
    }
}
