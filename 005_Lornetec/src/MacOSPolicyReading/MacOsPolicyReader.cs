using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using log4net;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using Lornetec.Licensing.Desktop;
using Lornetec.Settings.Backends;

namespace MacOSPolicyReading
{
    /// <summary>
    /// Product-key policy reader for macOS, backed by CoreFoundation Preferences.
    /// </summary>
    [SupportedOSPlatform("macos")]
    internal sealed class MacOsPolicyReader : IProductKeyPolicyReader
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MacOsPolicyReader));

        public IEnumerable<ProductKeyPair> ReadPolicyKeys(string productNamespace)
        {
            // At most one pair is produced here; macOS has no per-user policy key.
            var pairs = new List<ProductKeyPair>();

            // Managed preferences are forced, machine-wide — the analogue of HKLM. Every cfprefs
            // failure degrades to "no managed key" rather than crashing the caller.
            var machineKey = ReadManagedKey(productNamespace);
            if (!string.IsNullOrWhiteSpace(machineKey))
                pairs.Add(new ProductKeyPair(PolicyType.LocalMachine, machineKey.ToUpperInvariant()));

            return pairs;
        }

        // Reads the ProductKey for <productNamespace> from the forced (managed) preference
        // domain. Returns null when the domain can't be resolved or no forced key is present.
        private static string ReadManagedKey(string productNamespace)
        {
            string domain;
            // When no domain resolves, null comes back without a log entry.
            if (!CFPreferencesDomain.TryResolve(out domain))
                return null;

            try
            {
                using (var key = CoreFoundation.CFString(CFPreferencesBackend.FlattenKey(productNamespace, "ProductKey")))
                using (var appId = CoreFoundation.CFString(domain))
                using (var value = CoreFoundation.CopyAppValue((nint)key, (nint)appId))
                {
                    // A value that exists but is not forced is ignored, so a key a user sets in
                    // ordinary preferences can't act as policy.
                    if (value.IsNull || !CoreFoundation.IsForced((nint)key, (nint)appId))
                        return null;

                    string text;
                    // A value that is not a string reads as no key.
                    return CoreFoundation.TryGetString((nint)value, out text) ? text : null;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Unable to read managed ProductKey for namespace '{productNamespace}'", ex);
                ExceptionsPubSub.Instance.RequestHandling(ex);
                return null;
            }
        }
    }
}
