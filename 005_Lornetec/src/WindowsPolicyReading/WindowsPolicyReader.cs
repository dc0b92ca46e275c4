/*
 * Reads a ProductKey value from Software\Policies\Lornetec\<namespace> under the current-user hive
 * and then the local-machine hive. It returns up to two uppercased pairs tagged with their hive. A
 * hive whose key or value is absent, blank or unreadable contributes nothing, because read errors
 * are logged and sent to ExceptionsPubSub instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Microsoft.Win32;
using log4net;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Licensing.Desktop;

namespace WindowsPolicyReading
{
    [SupportedOSPlatform("windows")]
    internal sealed class WindowsPolicyReader : IProductKeyPolicyReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsPolicyReader));

        public IEnumerable<ProductKeyPair> ReadPolicyKeys(string productNamespace)
        {
            // The current-user entry precedes the local-machine one, and both are kept even when
            // the keys are equal.
            var pairs = new List<ProductKeyPair>();

            var hkcuKey = TryReadKey(Registry.CurrentUser, productNamespace);
            if (!string.IsNullOrWhiteSpace(hkcuKey))
                pairs.Add(new ProductKeyPair(PolicyType.CurrentUser, hkcuKey.ToUpperInvariant()));

            var hklmKey = TryReadKey(Registry.LocalMachine, productNamespace);
            if (!string.IsNullOrWhiteSpace(hklmKey))
                pairs.Add(new ProductKeyPair(PolicyType.LocalMachine, hklmKey.ToUpperInvariant()));

            return pairs;
        }

        private static string TryReadKey(RegistryKey root, string productNamespace)
        {
            try
            {
                // OpenSubKey returns null for a missing key and GetValue null for a missing value.
                // A non-string value is converted with ToString.
                using (var dkKey = root.OpenSubKey(@"Software\Policies\Lornetec\" + productNamespace))
                    return dkKey?.GetValue("ProductKey")?.ToString();
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to read policy ProductKey from '{root.Name}\\Software\\Policies\\Lornetec\\{productNamespace}'", ex);
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return null;
            }
        }
    }
}
