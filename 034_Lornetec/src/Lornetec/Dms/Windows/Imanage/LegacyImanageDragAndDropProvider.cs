/*
 * Reads iManage document references from the Unicode text of a drag or paste without calling any
 * service. TryCreate hands the text to GetImanageFiles, which splits it into CRLF-separated
 * entries and passes each one to TryCreateImanageFileDescriptor. That method expects a display
 * name and a URL separated by a bare line feed, takes the library, document and version numbers
 * from the end of the URL, and uses the display name as the file name. Entries that do not fit are
 * skipped, and the drop is accepted when at least one entry fits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms.Windows.Imanage
{
    /// <summary>
    /// Extracts iManage DocMgmt files from webshell drag/paste text: each entry is a display name and a URL
    /// separated by a line feed, the URL ending in <c>/LibraryName!docnum.version</c>. No web API calls — fields
    /// are read straight from the string.
    /// </summary>
    public class LegacyImanageDragAndDropProvider : IDragAndDropProvider
    {
        private readonly IImanageEndpointProvider _endpointProvider;

        private static readonly Regex NameRegex = new Regex(
            @"^[^\n]+/(?<LibraryName>.*)!(?<DocumentNumber>\d+)\.(?<VersionNumber>\d+)$");

        public LegacyImanageDragAndDropProvider(IImanageEndpointProvider endpointProvider)
        {
            _endpointProvider = endpointProvider;
        }

        public bool TryCreate(IDataObject dataObject, out IList<IInputFile> inputFiles)
        {
            inputFiles = null;

            // Only the Unicode text format is read; a drag without it is declined immediately.
            if (!dataObject.GetDataPresent("UnicodeText"))
            {
                return false;
            }

            string dropString = (string)dataObject.GetData("UnicodeText").AssertNotNull();
            List<IInputFile> files = GetImanageFiles(dropString).ToList();

            if (!files.Any())
            {
                return false;
            }

            inputFiles = files;
            return true;
        }

        private IEnumerable<IInputFile> GetImanageFiles(string dropString)
        {
            // CRLF separates entries, while a bare LF separates the name from the URL inside one
            // entry, so splitting on CRLF first keeps each pair together; empty entries from
            // doubled CRLFs are dropped.
            string[] lines = dropString.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var line in lines)
            {
                if (TryCreateImanageFileDescriptor(line, out var imanageFile))
                {
                    yield return imanageFile;
                }
            }
        }

        private bool TryCreateImanageFileDescriptor(string line, out ImanageFileDescriptor data)
        {
            data = null;
            string[] parts = line.Split('\n');
            if (parts.Length != 2)
            {
                return false;
            }

            string displayName = parts[0];
            FileName modifiedName = displayName.ToWindowsFriendlyFileName();

            string operationableString = parts[1];
            if (!Uri.TryCreate(operationableString, UriKind.Absolute, out var builtUrl))
            {
                return false;
            }

            string normalizedUl = builtUrl.AbsoluteUri;
            Match match = NameRegex.Match(normalizedUl);
            if (!match.Success)
            {
                return false;
            }

            GroupCollection groups = match.Groups;
            // A regex match can still fail here when the digit run overflows int or uses non-ASCII
            // digits, which \d accepts but NumberStyles.None parsing does not.
            if (!int.TryParse(
                    groups["DocumentNumber"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int docNum))
            {
                return false;
            }

            if (!int.TryParse(
                    groups["VersionNumber"].Value,
                    NumberStyles.None,
                    CultureInfo.InvariantCulture,
                    out int verNum))
            {
                return false;
            }

            string tenantHint = ImanageTenantHints.ForResourceUrl(_endpointProvider, builtUrl);

            // The file name is the sanitised display name from the drop rather than a name looked
            // up from a service.
            data = new ImanageFileDescriptor(
                modifiedName,
                groups["LibraryName"].Value,
                docNum,
                verNum,
                null,
                tenantHint);

            return true;
        }
    }
}
