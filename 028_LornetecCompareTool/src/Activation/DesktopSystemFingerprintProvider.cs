/*
 * Builds a machine fingerprint as a two-element array: the Windows MachineGuid from the
 * Cryptography registry key under HKLM, then the SID of the current Windows user. Any failure is
 * logged, passed to the shared exception handler, and an empty array is returned instead.
 */
using Lornetec.Licensing;
using log4net;
using System;
using System.Reflection;
using System.Security.Principal;
using Lornetec.ExceptionHandling;
using Microsoft.Win32;

namespace Lornetec.CompareTool.Activation
{
    public class DesktopSystemFingerprintProvider : ISystemFingerprintProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public string[] GetPath()
        {
            try
            {
                string windowsMachineGuid = GetWindowsMachineGuid();
                string currentUserSid = WindowsIdentity.GetCurrent().User.Value;

                return new[] {windowsMachineGuid, currentUserSid};
            }
            catch (Exception e)
            {
                Log.Error("Not able to get fingerprints.", e);
                ExceptionsPubSub.Instance.RequestHandling(e);
            }

            return Array.Empty<string>();
        }

        private static string GetWindowsMachineGuid()
        {
            // GetValue returns an empty string when MachineGuid is absent; if the key cannot be
            // opened, key is null and the call throws into GetPath's catch.
            using var key = Registry.LocalMachine?.OpenSubKey("Software\\Microsoft\\Cryptography");
            return key.GetValue("MachineGuid", string.Empty)?.ToString();
        }
    }
}
