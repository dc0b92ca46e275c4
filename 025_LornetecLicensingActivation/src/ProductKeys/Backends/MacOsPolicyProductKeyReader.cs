/*
 * Reads a product key from macOS managed preferences for the given product namespace and returns
 * at most one key, tagged LocalMachine and upper-cased. The value is used only when the preference
 * is forced by management. An unresolvable domain, an absent or unforced value, a non-string
 * value, or any exception yields an empty list, and exceptions are logged and reported silently.
 */
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Settings.Backends;
using log4net;
using System.Collections.Generic;
using Lornetec.ExceptionHandling;
using System.Runtime.Versioning;

namespace Lornetec.Licensing.Activation.ProductKeys.Backends;

[SupportedOSPlatform("macos")]
internal sealed class MacOsPolicyProductKeyReader : IProductKeyPolicyReader
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(MacOsPolicyProductKeyReader));

    public IEnumerable<ProductKey> ReadPolicyKeys(string productNamespace)
    {
        var keys = new List<ProductKey>();

        var value = ReadManagedKeyOrNull(productNamespace);
        if (!string.IsNullOrWhiteSpace(value))
        {
            keys.Add(new ProductKey(ProductKeyOrigin.LocalMachine, value!.ToUpperInvariant()));
        }

        return keys;
    }

    private static string? ReadManagedKeyOrNull(string productNamespace)
    {
        // Without a resolvable preferences domain there is nothing to look up.
        if (!CFPreferencesDomain.TryResolve(out var domain))
        {
            return null;
        }

        try
        {
            using var managedKey = CoreFoundation.CFString(
                CFPreferencesBackend.FlattenKey(productNamespace, "ProductKey"));
            using var application = CoreFoundation.CFString(domain);
            using var value = CoreFoundation.CopyAppValue(managedKey, application);

            // A value that exists but is not forced, such as one the user set, is ignored.
            if (value.IsNull || !CoreFoundation.IsForced(managedKey, application))
            {
                return null;
            }

            return CoreFoundation.TryGetString(value, out var text) ? text : null;
        }
        catch (Exception exception)
        {
            Log.Error($"Unable to read managed ProductKey for namespace '{productNamespace}'", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Silent);
            return null;
        }
    }
}
