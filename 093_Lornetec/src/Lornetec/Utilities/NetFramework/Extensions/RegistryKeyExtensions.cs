using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Lornetec.Utilities.NetFramework.Extensions
{
    /// <summary>
    /// Registry reads and writes that report failure through the return value instead of throwing:
    /// a missing key or value, a value of another kind, or denied access all give false.
    /// A null value name stands for the key's default value.
    /// </summary>
    public static class RegistryKeyExtensions
    {
        public static bool TryOpenSubKey(this RegistryKey key, string name, bool writable, out RegistryKey subKey)
        {
            try
            {
                subKey = key?.OpenSubKey(name, writable);
            }
            catch (Exception e) when (IsAccessFailure(e))
            {
                subKey = null;
            }

            return subKey != null;
        }

        /// <summary>
        /// Opens the sub key for writing, creating it (and any missing parents) when absent.
        /// </summary>
        public static bool TryOpenOrCreateSubKey(this RegistryKey key, string name, out RegistryKey subKey)
        {
            try
            {
                subKey = key.CreateSubKey(name, true);
            }
            catch (Exception e) when (IsAccessFailure(e))
            {
                subKey = null;
            }

            return subKey != null;
        }

        /// <summary>
        /// Reads a string value (REG_SZ or REG_EXPAND_SZ, expanded).
        /// </summary>
        public static bool TryGetStringValue(this RegistryKey key, string name, out string value)
        {
            try
            {
                value = key.GetValue(name) as string;
            }
            catch (Exception e) when (IsAccessFailure(e))
            {
                value = null;
            }

            return value != null;
        }

        /// <summary>
        /// Reads a DWORD value into <paramref name="value"/>; when there is none, value keeps what it
        /// held.
        /// </summary>
        public static bool TryGetDwordValue(this RegistryKey key, string name, ref int? value)
        {
            object raw;
            try
            {
                raw = key.GetValue(name);
            }
            catch (Exception e) when (IsAccessFailure(e))
            {
                return false;
            }

            if (raw is int dword)
            {
                value = dword;
                return true;
            }

            return false;
        }

        public static bool TryGetSubKeyStringValue(this RegistryKey key, string subKeyPath, string valueName, out string value)
        {
            value = null;
            if (!key.TryOpenSubKey(subKeyPath, false, out var subKey))
            {
                return false;
            }

            using (subKey)
            {
                return subKey.TryGetStringValue(valueName, out value);
            }
        }

        /// <summary>
        /// Reads the default value of the sub key.
        /// </summary>
        public static bool TryGetSubKeyStringValue(this RegistryKey key, string subKeyPath, out string value)
        {
            return key.TryGetSubKeyStringValue(subKeyPath, null, out value);
        }

        public static bool TryGetSubKeyDwordValue(this RegistryKey key, string subKeyPath, string valueName, out int value)
        {
            value = 0;
            if (!key.TryOpenSubKey(subKeyPath, false, out var subKey))
            {
                return false;
            }

            using (subKey)
            {
                int? read = null;
                if (!subKey.TryGetDwordValue(valueName, ref read))
                {
                    return false;
                }

                value = read.Value;
                return true;
            }
        }

        /// <summary>
        /// Writes a DWORD value, creating the sub key when missing.
        /// </summary>
        public static bool TrySetSubKeyDwordValue(this RegistryKey key, string subKeyPath, string valueName, int value)
        {
            return TrySetSubKeyValue(key, subKeyPath, valueName, value, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Writes a REG_SZ value, creating the sub key when missing.
        /// </summary>
        public static bool TrySetSubKeyStringValue(this RegistryKey key, string subKeyPath, string valueName, string value)
        {
            return TrySetSubKeyValue(key, subKeyPath, valueName, value, RegistryValueKind.String);
        }

        /// <summary>
        /// The short form of the key's hive for logs, e.g. HKCU for HKEY_CURRENT_USER; a hive
        /// without a short form keeps its full name.
        /// </summary>
        public static string GetShortRootKeyString(this RegistryKey key)
        {
            string name = key.Name;
            int separator = name.IndexOf('\\');
            string root = separator < 0 ? name : name.Substring(0, separator);
            return root switch
            {
                "HKEY_CURRENT_USER" => "HKCU",
                "HKEY_LOCAL_MACHINE" => "HKLM",
                "HKEY_CLASSES_ROOT" => "HKCR",
                "HKEY_USERS" => "HKU",
                "HKEY_CURRENT_CONFIG" => "HKCC",
                _ => root
            };
        }

        private static bool TrySetSubKeyValue(RegistryKey key, string subKeyPath, string valueName, object value, RegistryValueKind kind)
        {
            if (!key.TryOpenOrCreateSubKey(subKeyPath, out var subKey))
            {
                return false;
            }

            using (subKey)
            {
                try
                {
                    subKey.SetValue(valueName, value, kind);
                    return true;
                }
                catch (Exception e) when (IsAccessFailure(e))
                {
                    return false;
                }
            }
        }

        private static bool IsAccessFailure(Exception e) =>
            e is SecurityException || e is UnauthorizedAccessException || e is IOException;
    }
}
