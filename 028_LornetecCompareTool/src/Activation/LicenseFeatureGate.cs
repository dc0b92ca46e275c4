/*
 * Decides which comparison outputs, exports, file types and integrations are available. It
 * combines the license tier (Pro when the validator's product name counts as Pro) with flags in
 * FeatureConfigurationRegistry. Setup writes tier-specific visibility flags and a default
 * comparison output into the registry, and throws InvalidOperationException when no permitted
 * default is enabled. Instance members re-check the tier on every read. Static members read only
 * registry flags, mostly through OutputAccessibilityMap, which is rebuilt from current flag values
 * each time it is read.
 */
using System;
using System.Collections.Generic;

using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using ElraVan.WebHost;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.Licensing.Desktop;
using Lornetec.Office.InstallationInfo;

using log4net;

namespace Lornetec.CompareTool.Activation;

public class LicenseFeatureGate
{
    private static readonly ILog s_logger = LogManager.GetLogger(typeof(LicenseFeatureGate));

    private readonly IOfficeInstallationFinder _officeFinder;
    private readonly HttpListenerConfig _httpListenerConfig;
    private readonly LicenseValidator _licenseValidator;

    public LicenseFeatureGate(
        LicenseValidator licenseValidator,
        IOfficeInstallationFinder officeFinder,
        HttpListenerConfig httpListenerConfig)
    {
        _licenseValidator = licenseValidator;
        _officeFinder = officeFinder;
        _httpListenerConfig = httpListenerConfig;
    }

    /// <summary>
    /// Re-evaluated on every read, so it follows the validator's current product name: Pro maps to
    /// Legal, anything else to Default.
    /// </summary>
    public CompareToolMode Mode =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) ? CompareToolMode.Legal : CompareToolMode.Default;

    /// <summary>
    /// Writes registry values rather than returning them, so the visibility properties and the
    /// default output reflect whichever tier was current when this ran.
    /// </summary>
    public void Setup()
    {
        var legalEnabled = ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);
        if (legalEnabled)
        {
            SetupProVersionFeatures();
        }
        else
        {
            SetupStandardVersionFeatures();
        }
    }

    /// <summary>
    /// Standard tier hides the output and markup-scheme settings, turns iManage off and allows only
    /// the side-by-side (Lornetec) output as the default.
    /// </summary>
    private static void SetupStandardVersionFeatures()
    {
        FeatureConfigurationRegistry.OutputConfigSettingVisible.SetValueWithoutTelemetry(false);
        FeatureConfigurationRegistry.MarkupSchemeSettingVisible.SetValueWithoutTelemetry(false);
        FeatureConfigurationRegistry.IsImanageEnabled.SetValueWithoutTelemetry(false);

        var comparisonOutput = ComparisonOutputDto.Lornetec;
        // With the Lornetec output flag off, Standard has no permitted default, so this throws.
        // The three flags above have already been written by then.
        if (!FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value)
        {
            const string errorMessage = "Side By Side Output is disabled, but it's the only output that Standard user can set...";
            s_logger.Error(errorMessage);
            throw new InvalidOperationException(errorMessage);
        }

        FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(comparisonOutput);
    }

    /// <summary>
    /// Pro tier shows both settings sections, then picks a default. The saved initial output wins
    /// if it is accepted; otherwise the fallback chain below is used.
    /// </summary>
    private static void SetupProVersionFeatures()
    {
        FeatureConfigurationRegistry.OutputConfigSettingVisible.SetValueWithoutTelemetry(true);
        FeatureConfigurationRegistry.MarkupSchemeSettingVisible.SetValueWithoutTelemetry(true);

        var savedInitialOutput = FeatureConfigurationRegistry.InitialComparisonOutput.Value;
        // The saved text must be non-blank, parse as a ComparisonOutputDto and be accessible in
        // the map. A numeric string such as "99" parses to an undefined value, has no map entry,
        // and so falls through to the chain.
        if (!string.IsNullOrWhiteSpace(savedInitialOutput)
            && Enum.TryParse<ComparisonOutputDto>(savedInitialOutput, out var outputDto)
            && IsOutputAccessible(outputDto))
        {
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(outputDto);
            return;
        }

        // If Redline is disabled use Tracked Changes
        if (FeatureConfigurationRegistry.IsRedlineOutputEnabled.Value)
        {
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.Redline.ToDto());
        }
        else
        {
            s_logger.Warn("Redline Output is disabled");
            if (FeatureConfigurationRegistry.IsTrackChangesWordOutputEnabled.Value)
            {
                s_logger.Warn("Tracked Changes Output will be set as default");
                FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.TrackChangesWord.ToDto());
            }
            else
            {
                s_logger.Warn("Tracked Changes Output is disabled");
                if (FeatureConfigurationRegistry.IsRedlineDocxOutputEnabled.Value)
                {
                    s_logger.Warn("Redline docx Output will be set as default");
                    FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.RedlineDocx.ToDto());
                }
                else
                {
                    s_logger.Warn("Redline docx Output is disabled");
                    if (FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value)
                    {
                        s_logger.Info("Side By Side Output will be used as default");
                        FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.Lornetec.ToDto());
                    }
                    else
                    {
                        // Reached only when all four chain outputs are disabled. The visibility
                        // flags set at the top stay true.
                        const string errorMessage = "Side By Side Output is also disabled.";
                        s_logger.Error(errorMessage);
                        throw new InvalidOperationException(errorMessage);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A new dictionary with ten entries is built on every get, so callers always see current flag
    /// values and writes to the returned dictionary have no lasting effect. NativeOffice counts as
    /// accessible only when both its output flag and ShowNativeInOffice are on. The Lornetec entry
    /// comes from IsLornetecOutputEnabled.
    /// </summary>
    public static Dictionary<ComparisonOutputDto, bool> OutputAccessibilityMap
    {
        get
        {
            var legalEnabled = FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value;
            s_logger.Debug($"OutputAccessibilityMap - IsLornetecOutputEnabled.Value = {legalEnabled}");

            var outputAccessibility =
                new Dictionary<ComparisonOutputDto, bool>
                {
                    { ComparisonOutputDto.Lornetec, legalEnabled },
                    { ComparisonOutputDto.Redline, FeatureConfigurationRegistry.IsRedlineOutputEnabled.Value },
                    { ComparisonOutputDto.RedlineDocx, FeatureConfigurationRegistry.IsRedlineDocxOutputEnabled.Value },
                    { ComparisonOutputDto.DeparturesTable, FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value },
                    { ComparisonOutputDto.TrackChangesWord, FeatureConfigurationRegistry.IsTrackChangesWordOutputEnabled.Value },
                    { ComparisonOutputDto.ChangedPages, FeatureConfigurationRegistry.IsChangedPagesOutputEnabled.Value },
                    { ComparisonOutputDto.RedlineExcel, FeatureConfigurationRegistry.IsExcelRedlineOutputEnabled.Value },
                    { ComparisonOutputDto.RedlinePowerpoint, FeatureConfigurationRegistry.IsPowerPointRedlineOutputEnabled.Value },
                    {
                        ComparisonOutputDto.NativeOffice, FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value
                                                          && FeatureConfigurationRegistry.ShowNativeInOffice.Value
                    },
                    { ComparisonOutputDto.TextOnly, FeatureConfigurationRegistry.IsTextOnlyCompareEnabled.Value },
                };
            return outputAccessibility;
        }
    }

    /// <summary>
    /// Converts to the DTO and applies the same tier and Office checks.
    /// </summary>
    public bool IsOutputAccessibleWithLicenseCheck(ComparisonOutput comparisonOutput) =>
        IsOutputAccessibleWithLicenseCheck(comparisonOutput.ToDto());

    /// <summary>
    /// Lornetec is the only output that skips the Pro check. For example, a Standard license asking
    /// for Redline gets false before any flag is read.
    /// </summary>
    public bool IsOutputAccessibleWithLicenseCheck(ComparisonOutputDto comparisonOutput)
    {
        if (comparisonOutput != ComparisonOutputDto.Lornetec)
        {
            var legalEnabled = ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);
            if (!legalEnabled)
            {
                return false;
            }
        }

        // NativeOffice also needs an Office installation. For example, on Pro with no Office found
        // this returns false even when the map allows it.
        if (comparisonOutput is ComparisonOutputDto.NativeOffice
            && !NativeOfficeAvailable)
        {
            return false;
        }

        return IsOutputAccessible(comparisonOutput);
    }

    /// <summary>
    /// Queries the installation finder on every read; no result is cached here.
    /// </summary>
    public bool NativeOfficeAvailable => _officeFinder.GetInstallationInfo().Available;

    /// <summary>
    /// Depends only on registry flags, not on the license tier. Export ids with no ExportType
    /// mapping are logged and treated as inaccessible.
    /// </summary>
    public static bool IsExportAccessible(ArtifactIdentifiers exportId, ENextStepOutputExtension fileExtension)
    {
        var exportType = ExportConstants.ExportTypeMapping.GetExportType(exportId);
        if (!exportType.HasValue)
        {
            s_logger.Info($"IsExportAccessible - Failed to map exportId '{exportId}' to ExportType");
            return false;
        }

        s_logger.Debug($"IsExportAccessible - Checking exportId '{exportId}' (ExportType.{exportType}) with extension {fileExtension}");

        switch (exportType.Value)
        {
            case ExportType.None:
                return false;

            case ExportType.Original:
            case ExportType.Revised:
                return true;

            case ExportType.ChangesReport:
                return FeatureConfigurationRegistry.IsChangesReportEnabled.Value;

            case ExportType.DeparturesTable:
                return FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value;

            // The docx extension selects the RedlineDocx flag; every other extension uses the
            // Redline flag.
            case ExportType.Redline:
                return fileExtension == ENextStepOutputExtension.Docx
                    ? OutputAccessibilityMap[ComparisonOutputDto.RedlineDocx]
                    : OutputAccessibilityMap[ComparisonOutputDto.Redline];

            case ExportType.TrackChanges:
                return OutputAccessibilityMap[ComparisonOutputDto.TrackChangesWord];

            // Reads only the native-output flag, unlike the map's NativeOffice entry, which also
            // needs ShowNativeInOffice.
            case ExportType.NativeOfficeTrackChanges:
                return FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value;

            case ExportType.ChangedPages:
                return OutputAccessibilityMap[ComparisonOutputDto.ChangedPages];

            // All four side-by-side style exports follow the Lornetec output entry.
            case ExportType.SideBySide:
            case ExportType.SideBySideSingleDocument:
            case ExportType.OriginalWithHighlights:
            case ExportType.RevisedWithHighlights:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];

            case ExportType.AiReadyRedline:
                return FeatureConfigurationRegistry.IsAiReadyRedlineOutputEnabled.Value;

            default:
                return false;
        }
    }

    public static bool IsOutputAccessible(ComparisonOutput comparisonOutput) =>
        IsOutputAccessible(comparisonOutput.ToDto());

    /// <summary>
    /// False both for outputs that have no map entry and for outputs whose flags are off.
    /// </summary>
    public static bool IsOutputAccessible(ComparisonOutputDto comparisonOutput) =>
        OutputAccessibilityMap.TryGetValue(comparisonOutput, out var bb) && bb;

    /// <summary>
    /// The source documents (Default, Original, Modified) are always accessible. Generated types
    /// follow their output's map entry, and unlisted types are refused.
    /// </summary>
    public static bool IsFileTypeAccessible(CompareFileType fileType)
    {
        switch (fileType)
        {
            case CompareFileType.Default:
            case CompareFileType.Original:
            case CompareFileType.Modified:
                return true;
            case CompareFileType.TrackChanges:
                return OutputAccessibilityMap[ComparisonOutputDto.TrackChangesWord];
            case CompareFileType.ChangedPages:
                return OutputAccessibilityMap[ComparisonOutputDto.ChangedPages];
            case CompareFileType.Redline:
                return OutputAccessibilityMap[ComparisonOutputDto.Redline];
            case CompareFileType.RedlineDocx:
                return OutputAccessibilityMap[ComparisonOutputDto.RedlineDocx];
            case CompareFileType.SideBySide:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
            case CompareFileType.DeparturesTable:
                return OutputAccessibilityMap[ComparisonOutputDto.DeparturesTable];
            default:
                return false;
        }
    }

    /// <summary>
    /// Each integration property below requires the Pro tier and its own registry flag; either one
    /// being false turns it off.
    /// </summary>
    public bool IsImanageEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName)
        && FeatureConfigurationRegistry.IsImanageEnabled.Value;

    public bool IsSharePointEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName)
        && FeatureConfigurationRegistry.IsSharePointEnabled.Value;

    public bool IsNetDocsEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) && FeatureConfigurationRegistry.NetDocsEnabled.Value;

    public bool IsWorldoxEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) && FeatureConfigurationRegistry.IsWorldoxEnabled.Value;

    public bool IsRenvobexEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) && FeatureConfigurationRegistry.IsRenvobexEnabled.Value;

    /// <summary>
    /// Non-Pro is always false; Pro defers to the HTTP listener configuration.
    /// </summary>
    public bool PerUserCommunicationEnabled => ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName)
                                                    ? _httpListenerConfig.PerUserCommunicationEnabled
                                                    : false;

    /// <summary>
    /// Reads the flag alone, which Setup sets per tier. OutputConfigSetting adds a live Pro check
    /// on top of the same flag.
    /// </summary>
    public bool OutputSectionVisible => FeatureConfigurationRegistry.OutputConfigSettingVisible.Value;

    public bool OutputConfigSetting =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) && FeatureConfigurationRegistry.OutputConfigSettingVisible.Value;

    /// <summary>
    /// Needs the Pro tier and an available Office installation; the Redline output flag is not
    /// consulted.
    /// </summary>
    public bool RedlineEnabled
    {
        get
        {
            var isLegalVersion = ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);

            return isLegalVersion && _officeFinder.GetInstallationInfo().Available;
        }
    }

    public bool RedlineSettingsVisible =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName) && FeatureConfigurationRegistry.MarkupSchemeSettingVisible.Value;

    public bool IsSettingsIntegrationTabVisible => ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);

    public bool IsLegalMode => ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);

    public bool OcrEnabled => ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);

    /// <summary>
    /// Enabled only for Pro when the conversion-engine setting is not read-only.
    /// </summary>
    public bool DocxConversionEngineEnabled =>
        ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName)
        && !Configuration.Settings.DocxToPdfConversionEngine.IsReadOnly;

    /// <summary>
    /// Builds on IsImanageEnabled, so it also needs Pro and the iManage flag.
    /// </summary>
    public bool ImanageAutoLogInEnabled => IsImanageEnabled && FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value;

    /// <summary>
    /// Checks if the current license allows standard or pro profiles.
    /// </summary>
    /// <param name="redlineProfileSettings"> The current loaded profile settings. </param>
    public void ValidateRedlineProfile(RedlineProfileSettings redlineProfileSettings)
    {
        // Pro leaves the profile untouched.
        var legalEnabled = ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);
        if (legalEnabled)
        {
            return;
        }

        // Non-Pro resets the markup scheme and the default-author option, clears the custom author
        // text and hides the author dropdown. The passed object is changed in place.
        redlineProfileSettings.RedlineMarkupScheme = RedlineSettings.Default;
        redlineProfileSettings.DefaultAuthorCustomOptionValue = string.Empty;
        redlineProfileSettings.DefaultAuthorOption = RedlineDefaultAuthorOptions.Default;
        redlineProfileSettings.DefaultAuthorLauncherDropdownVisible = false;
    }

    /// <summary>
    /// Checks if this compare descriptor is valid for the current license.
    /// </summary>
    /// <param name="compareDescriptor"> The compare to check. </param>
    /// <returns> True if the compare is valid with the current license. </returns>
    public bool IsValid(CompareDescriptor compareDescriptor)
    {
        // Pro accepts every compare.
        var legalEnabled = ProductInfoHelper.IsProductIdPro(_licenseValidator.ProductName);
        if (legalEnabled)
        {
            return true;
        }

        // Non-Pro accepts only compares whose comparison type is Lornetec (side by side).
        return compareDescriptor.ComparisonType == ComparisonOutput.Lornetec;
    }
}
