/*
 * Reads the UnicodeText payload of a drop and turns each entry into an iManage file descriptor.
 * TryCreate passes the text to ParseString, which splits it into entries on CRLF.
 * TryGetImanageData then expects each entry to be a display name and a path separated by a single
 * LF. Entries in any other shape are skipped, and the drop is accepted only if at least one entry
 * parses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Linq;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// iManage drag-and-drop provider for the UnicodeText format, where each entry
/// is a display name line followed by a ".../LibraryName!DocumentNumber.VersionNumber" line.
/// </summary>
public class ImanageDragAndDropProvider : IDragAndDropProvider
{
        /// <summary>
        /// The greedy leading part makes LibraryName start after the last slash, so
        /// "x/db/Lib1!123.4" gives Lib1, 123 and 4.
        /// </summary>
        private static readonly Regex NewFormatRegex = new Regex(@"^[^\n]+/(?<LibraryName>.*)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$");

        public bool TryCreate(IDataObject dataObject, out IList<IInputFile>? inputFiles) 
        {
            inputFiles = null;
            if (!dataObject.GetDataPresent("UnicodeText")) 
                return false;

            var iwDocumentUris = ParseString((string)dataObject.GetData("UnicodeText").AssertNotNull()).ToList();
            // An empty or unparseable payload returns false and leaves inputFiles null.
            if (!iwDocumentUris.Any()) return false;

            inputFiles = iwDocumentUris;

            return true;
        }

        private static IEnumerable<IInputFile> ParseString(string dropString)
        {
            // An entry with CRLF between its two lines is cut in two here and each half is then
            // rejected, so only a bare LF can separate the name from the path.
            var arr = dropString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var iwDocUri in arr)
            {
                var couldParse = TryGetImanageData(iwDocUri, out var fileDescriptor);
                if (!couldParse) continue;

                yield return fileDescriptor!;
            }
        }

        /// <summary>
        /// Parse two-line format: displayName + .../libraryName!docNum.verNum
        /// </summary>
        private static bool TryGetImanageData(string value, out ImanageFileDescriptor? data)
        {
            data = null;

            var split = value.Split('\n');
            // A trailing LF adds an empty third part, so such an entry is rejected.
            if (split.Length != 2) return false;

            var fileName = FileName.Parse(split[0]);
            var docInfo = split[1];

            var match = NewFormatRegex.Match(docInfo);
            if (!match.Success) return false;

            var groups = match.Groups;
            data = new ImanageFileDescriptor(fileName,
                groups["LibraryName"].Value,
                int.Parse(groups["DocumentNumber"].Value, CultureInfo.InvariantCulture),
                int.Parse(groups["VersionNumber"].Value, CultureInfo.InvariantCulture),
                null
            );

            return true;
        }
}
