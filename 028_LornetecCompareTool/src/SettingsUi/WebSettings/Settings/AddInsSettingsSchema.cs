/*
 * Builds the read-only settings behind the add-ins section. One flag shows the section only when
 * the licensed mode is Legal, and three strings give the installed Word, Outlook and Excel add-in
 * versions. Each value sits in a lambda, so the feature delegate and the install lookups run only
 * when a setting's value is asked for, never while CreateSettings builds the list.
 */
using System;
using System.Collections.Generic;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using static Lornetec.CompareTool.Setup.OfficeVsto;
using static Lornetec.CompareTool.Setup.SetupShared;
using log4net;
using Lornetec.WebFrame.Abstractions.Settings;

namespace Lornetec.CompareTool.SettingsUi.WebSettings.Settings;

public static class AddInsSettingsSchema
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(AddInsSettingsSchema));

    /// <summary>
    /// The features delegate is called only inside the sectionVisible lambda, so creating the
    /// settings does no licensing work.
    /// </summary>
    public static IEnumerable<ISetting> CreateSettings(Func<LicensedFeatures> features)
    {
        yield return new ReadOnlySetting("addins.sectionVisible", () => features().Mode == CompareToolMode.Legal);

        yield return new ReadOnlySetting("addins.wordVersion",
            () => DetectStatus(VstoOfficeApp.Word, "Lornetec.CompareTool.WordAddIn"));
        yield return new ReadOnlySetting("addins.outlookVersion",
            () => DetectStatus(VstoOfficeApp.Outlook, "Lornetec.CompareTool.OutlookAddIn"));
        yield return new ReadOnlySetting("addins.excelVersion",
            () => DetectStatus(VstoOfficeApp.Excel, "Lornetec.CompareTool.ExcelAddIn"));
    }

    /// <summary>
    /// Detects the installed version of an Office add-in, checking the per-user installation first and then the
    /// per-machine one. Returns "" when no installation is found.
    /// </summary>
    private static string DetectStatus(VstoOfficeApp app, string vstoManifestBaseName)
    {
        // The per-user scope is checked first, so when both scopes have an install, the per-user
        // version is the one reported.
        foreach (var scope in new[] { InstallScope.User, InstallScope.Machine })
        {
            try
            {
                var version = GetAddinVersionCurrentlyInstalled(scope, app, vstoManifestBaseName);
                if (version != null)
                {
                    return version.ToString();
                }
            }
            catch (Exception ex)
            {
                // A failed lookup in one scope is logged at debug level and the loop moves on to
                // the next scope. The exception never reaches the caller, and a lookup that fails
                // in both scopes yields the empty string.
                Log.Debug($"Failed to detect {app} add-in version: {ex.Message}");
            }
        }

        return "";
    }
}
