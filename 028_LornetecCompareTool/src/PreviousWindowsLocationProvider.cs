using System;
using System.IO;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetFramework;

namespace Lornetec.CompareTool;

public class PreviousWindowsLocationProvider : IPreviousWindowsLocationProvider
{
    public string? PreviousLocation
    {
        get
        {
            var value = FeatureConfigurationRegistry.WindowsSavePreviousLocation.Value;

            // The prefix is stripped again on read, so values that were stored with a prefix are
            // still checked and returned in plain form.
            var unPrefixedValue = Utils.StripWindowsLongPathPrefix(value);

            return CheckAndFetchProvenLocation(unPrefixedValue);
        }

        // Null is stored as an empty string, and the getter turns that back into null.
        set =>
            FeatureConfigurationRegistry.WindowsSavePreviousLocation.Value =
                Utils.StripWindowsLongPathPrefix(value ?? string.Empty);
    }

    /// <summary>
    /// Return the path verbatim if the directory exists.
    /// </summary>
    /// <param name="value"></param>
    /// <returns>String or null</returns>
    static string? CheckAndFetchProvenLocation(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        // Invalid path characters or access failures come back as null and are never thrown to the
        // caller.
        try
        {
            // ANY live, reachable directory — local, subst-mapped, or a reconnected network
            // share — is returned verbatim.
            if (Directory.Exists(value))
            {
                return value;
            }

            // The directory no longer exists. If the path points at a network drive that has
            // gone away, return null instead of a path that does not exist; otherwise return
            // null rather than throwing for any other invalid path.
            var root = Path.GetPathRoot(value);

            // This check only matters when the path has a root. Rootless or relative paths skip
            // it.
            if (root is not null && IsNetworkDriveUnavailable(root))
            {
                return null;
            }
        }
        catch (Exception)
        {
            return null;
        }

        return null;
    }

    // True only when the path is on a network drive that is not ready. A missing local path
    // yields false.
    static bool IsNetworkDriveUnavailable(string drive)
    {
        try
        {
            var info = new DriveInfo(drive);

            // Requires both a network drive and not ready. A missing local drive or folder gives
            // false.
            return info.DriveType == DriveType.Network && !info.IsReady;
        }
        catch
        {
            // An unrecognised drive string gives false rather than throwing.
            return false;
        }
    }
}
