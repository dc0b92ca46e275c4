/*
 * Reads policy product keys from the Windows registry at Software\Policies\Lornetec\<namespace>,
 * value ProductKey, first from the current-user hive and then from the local-machine hive. Keys
 * come back in that order, upper-cased and tagged with their hive's origin. A blank or missing
 * value, or a failure in one hive, only leaves that hive out.
 */
using Lornetec.Licensing.Activation.ProductKeys;
using log4net;
using Microsoft.Win32;
using System.Collections.Generic;
using Lornetec.ExceptionHandling;
using System.Runtime.Versioning;

namespace Lornetec.Licensing.Activation.ProductKeys.Backends;

[SupportedOSPlatform("windows")]
internal sealed class WindowsPolicyProductKeyReader : IProductKeyPolicyReader
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsPolicyProductKeyReader));

    public IEnumerable<ProductKey> ReadPolicyKeys(string productNamespace)
    {
        var keys = new List<ProductKey>();

        var userPolicyKey = ReadKeyOrNull(Registry.CurrentUser, productNamespace);
        if (!string.IsNullOrWhiteSpace(userPolicyKey))
        {
            keys.Add(new ProductKey(ProductKeyOrigin.CurrentUser, userPolicyKey!.ToUpperInvariant()));
        }

        var machinePolicyKey = ReadKeyOrNull(Registry.LocalMachine, productNamespace);
        if (!string.IsNullOrWhiteSpace(machinePolicyKey))
        {
            keys.Add(new ProductKey(ProductKeyOrigin.LocalMachine, machinePolicyKey!.ToUpperInvariant()));
        }

        return keys;
    }

    private static string? ReadKeyOrNull(RegistryKey root, string productNamespace)
    {
        try
        {
            using var policyKey = root.OpenSubKey(@"Software\Policies\Lornetec\" + productNamespace);
            // A missing subkey or value gives null; a non-string value becomes its ToString form,
            // e.g. a DWORD 5 becomes "5".
            return policyKey?.GetValue("ProductKey")?.ToString();
        }
        catch (Exception exception)
        {
            Log.Error($@"Unable to read policy ProductKey from '{root}\Software\Policies\Lornetec\{productNamespace}'",
                exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Silent);
            return null;
        }
    }
}
