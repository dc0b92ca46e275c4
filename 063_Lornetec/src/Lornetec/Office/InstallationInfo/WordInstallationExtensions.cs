/*
 * Reads and writes per-user Word settings in HKCU for a detected installation. Both methods throw
 * OfficeInstallNotFoundException when given an info whose Available is false.
 * TryDisableWordConvertPdfWarning writes DisableConvertPdfWarning=1 under the version-specific
 * Word\Options key only when the value is not already 1. GetWordUserNameAndInitials reads the
 * shared Common\UserInfo key, which does not depend on the version.
 */
using log4net;
using Microsoft.Win32;

using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.Office.InstallationInfo
{
    public static class WordInstallationExtensions
    {
        private static readonly ILog mLogger = LogManager.GetLogger(typeof(WordInstallationExtensions));

        /// <summary>
        /// Only the major part is used; for example, Version 16.2 gives
        /// Software\Microsoft\Office\16.0.
        /// </summary>
        private static string GetWordKeyPath(IOfficeInstallationInfo info) => $@"Software\Microsoft\Office\{info.Version.Major}.0";

        public static bool TryDisableWordConvertPdfWarning(this IOfficeInstallationInfo info)
        {
            if (!info.Available) throw new OfficeInstallNotFoundException("Unable to find a compatible Word installation.", "Called an IOfficeInstallationInfo method with no installation.");

            // Because we can probably disable this setting for older versions of Word, there is no need to
            // complain about missing settings.
            var configurationKeyPath = GetWordKeyPath(info) + @"\Word\Options";
            // If the value is missing, cannot be read, or is anything other than 1, the method
            // falls through to writing it.
            if (RegistryKeyExtensions.TryGetSubKeyDwordValue(Registry.CurrentUser, configurationKeyPath, "DisableConvertPdfWarning", out var value) &&
                value == 1
                )
            {
                mLogger.Debug($"Word {info.Version.Major}.0 DisableConvertPdfWarning setting already enabled.");
                return true;
            }

            mLogger.Debug($"Word {info.Version.Major}.0 DisableConvertPdfWarning setting is disabled.");

            // Returns whatever the write reports, so true here means the value was set just now.
            return Registry.CurrentUser.TrySetSubKeyDwordValue(configurationKeyPath, "DisableConvertPdfWarning", 1);
        }

        /// <summary>
        /// Both values are required; a user name without initials still returns null.
        /// </summary>
        public static (string userName, string userInitials)? GetWordUserNameAndInitials(this IOfficeInstallationInfo info)
        {
            if (!info.Available) throw new OfficeInstallNotFoundException("Unable to find a compatible Word installation.", "Called an IOfficeInstallationInfo method with no installation.");

            // This path ignores info.Version, so the same values are read for every Office
            // version.
            if (!RegistryKeyExtensions.TryGetSubKeyStringValue(Registry.CurrentUser, @"Software\Microsoft\Office\Common\UserInfo", "UserName", out var userName))
            {
                mLogger.Warn("Failed to retrieve the user's Word username.");
                return null;
            }

            if (!RegistryKeyExtensions.TryGetSubKeyStringValue(Registry.CurrentUser, @"Software\Microsoft\Office\Common\UserInfo", "UserInitials", out var userInitials))
            {
                mLogger.Warn("Failed to retrieve the user's Word initials.");
                return null;
            }

            return (userName, userInitials);
        }

    }

}
