using System;
using System.IO;
using Lornetec.Culture;
using Lornetec.Dms.InputFile;
using Microsoft.Win32;
using NetDocuments.Client.COM;

namespace Lornetec.Dms.NetDocuments
{
    internal static class NetDocumentsHelper
    {
        public static void EnsureSuccessStatusCode(this ExtensibilityResult result)
        {
            EnsureSuccessStatusCode(result, context: null);
        }

        /// <summary>
        /// Translates a NetDocs <see cref="ExtensibilityResult"/> into a typed
        /// exception so callers don't silently act on failed operations.
        /// <paramref name="context"/> is appended to the user-facing
        /// message to describe what was being attempted when the COM call failed.
        /// </summary>
        public static void EnsureSuccessStatusCode(this ExtensibilityResult result, string context)
        {
            // Any result not listed, success included, returns without throwing.
            switch (result)
            {
                default:
                    return;
                // Connection-type failures and timeouts throw NotSupportedException, while Failure
                // and Error throw InputFileException. Callers tell the two kinds apart by
                // exception type.
                case ExtensibilityResult.NotSupportedOfflineMode:
                    throw new NotSupportedException("NetDocuments Offline mode not supported.");
                case ExtensibilityResult.ErrorNotExists:
                case ExtensibilityResult.ErrorServer:
                case ExtensibilityResult.ErrorCouldNotConnect:
                    throw new NotSupportedException(Messages.Error_CouldNotConnect);
                case ExtensibilityResult.Failure:
                    {
                        var detail = "Document not found in NetDocuments";
                        if (!string.IsNullOrWhiteSpace(context))
                        {
                            // The context is joined with ". " after the Failure text and with ": "
                            // after the Error text.
                            detail += $". {context}";
                        }
                        throw new InputFileException(detail);
                    }
                case ExtensibilityResult.Error:
                    {
                        var detail = "NetDocuments operation failed";
                        if (!string.IsNullOrWhiteSpace(context))
                        {
                            detail += $": {context}";
                        }
                        else
                        {
                            detail += $" with error code {result}";
                        }
                        throw new InputFileException(detail);
                    }
                case ExtensibilityResult.TimeOut:
                    throw new NotSupportedException(Messages.Error_CouldNotConnect);
            }
        }

        /// <summary>
        /// The client counts as installed if its AppID key exists in either registry view.
        /// </summary>
        public static bool IsNetDocInstalled
        {
            get
            {
                const string netDocumentsClsid = @"AppID\{F4F5BBD9-53D5-4F0B-B4BE-8C9B7C8DB2EE}";

                // Probe both the 32-bit and 64-bit HKCR views explicitly via
                // RegistryView so we don't depend on the host process's architecture.
                return HasSubKey(netDocumentsClsid, RegistryView.Registry32)
                    || HasSubKey(netDocumentsClsid, RegistryView.Registry64);
            }
        }

        /// <summary>
        /// Returns the canonical NetDocuments Echoing folder root on this machine, or null
        /// when the registry hives don't expose the value. Looks up HKLM first, then the
        /// per-user hive, on both 32-bit and 64-bit views.
        /// Returned as a full path with no trailing separator.
        /// </summary>
        public static string NetDocsEchoPrefix
        {
            get
            {
                const string subKey = @"SOFTWARE\NetVoyage\NetDocuments";
                const string valueName = "EchoingFolderPath";

                // HKLM wins over the per-user hive. Within each hive the 32-bit view is read
                // first, and blank values count as missing.
                string raw = ReadAnyView(RegistryHive.LocalMachine, subKey, valueName)
                          ?? ReadAnyView(RegistryHive.CurrentUser, subKey, valueName);

                if (string.IsNullOrWhiteSpace(raw)) return null;

                // Expand env vars, resolve to a full path and strip the trailing separator.
                var expanded = Environment.ExpandEnvironmentVariables(raw);
                // Path.GetFullPath throws if the expanded value is not a valid path.
                var normalized = Path.GetFullPath(expanded);
                return normalized.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
        }

        private static string ReadAnyView(RegistryHive hive, string subKey, string valueName)
        {
            string v = ReadStringValue(hive, RegistryView.Registry32, subKey, valueName);
            if (!string.IsNullOrWhiteSpace(v)) return v;
            return ReadStringValue(hive, RegistryView.Registry64, subKey, valueName);
        }

        private static string ReadStringValue(RegistryHive hive, RegistryView view, string subKey, string valueName)
        {
            // Returns null when the subkey is missing or the value is not a string.
            using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
            using (var key = baseKey.OpenSubKey(subKey))
            {
                return key?.GetValue(valueName) as string;
            }
        }

        private static bool HasSubKey(string subKey, RegistryView view)
        {
            using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, view))
            using (var key = hkcr.OpenSubKey(subKey))
            {
                return key is not null;
            }
        }
    }
}
