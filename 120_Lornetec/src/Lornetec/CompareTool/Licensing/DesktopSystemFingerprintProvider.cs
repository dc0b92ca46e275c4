/*
 * Builds a two-part fingerprint for licensing from the machine's cryptography MachineGuid and the
 * current Windows user's SID. One GetPath method serves two fingerprint interfaces of the same
 * name in different namespaces. Errors are logged, published to ExceptionsPubSub, and turned into
 * an empty array rather than rethrown.
 */
using System;
using System.Security.Principal;
using Lornetec.ExceptionHandling;
using Lornetec.Licensing;
using log4net;
using Microsoft.Win32;

namespace Lornetec.CompareTool.Licensing;

public class DesktopSystemFingerprintProvider : ISystemFingerprintProvider, Lornetec.Licensing.Validation.ISystemFingerprintProvider
{
    private static readonly ILog log = LogManager.GetLogger(typeof(DesktopSystemFingerprintProvider));

    public string[] GetPath()
    {
        try
        {
            string text = GetMachineId();
            IdentityReference user = WindowsIdentity.GetCurrent().User;
            string text2 = ((user != null) ? user.Value : null);
            if (text2 == null)
            {
                throw new InvalidOperationException("WindowsIdentity has no SID.");
            }
            string userId = text2;
            // The machine id comes first and becomes an empty string when the registry value is
            // missing, while the SID is guaranteed non-null by the check above.
            return new string[2]
            {
                text ?? string.Empty,
                userId
            };
        }
        catch (Exception requestEx)
        {
            log.Error("Not able to get fingerprints.", requestEx);
            ExceptionsPubSub.Instance.RequestHandling(requestEx);
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Returns null if the Cryptography key cannot be opened, and an empty string if the key exists
    /// without a MachineGuid value.
    /// </summary>
    private static string GetMachineId()
    {
        using RegistryKey registryKey = Registry.LocalMachine?.OpenSubKey("Software\\Microsoft\\Cryptography");
        return registryKey?.GetValue("MachineGuid", string.Empty)?.ToString();
    }
}
