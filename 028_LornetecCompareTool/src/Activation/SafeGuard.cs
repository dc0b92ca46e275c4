/*
 * Gates comparison outputs, exports, file types and integrations by product tier and by flags in
 * FeatureConfigurationRegistry. Setup reads the validator's product name through
 * ProductInfoHelper.IsProductIdPro and rewrites registry values. The standard path hides the
 * output and markup settings, turns iManage off and forces the Lornetec output as default. The pro
 * path shows those settings and picks a default from InitialComparisonOutput or a fallback chain,
 * throwing InvalidOperationException if nothing usable is enabled. The static checks all go
 * through OutputAccessibilityMap, which is rebuilt from the registry on each read, so they follow
 * current flag values.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Licensing;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using ElraVan.WebHost;
using Lornetec.ExceptionHandling;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.Office.InstallationInfo;
using log4net;

namespace Lornetec.CompareTool.Activation;

public class SafeGuard
{
    /// <summary>
    /// The logger is resolved once by reflection from the declaring type and is shared by the
    /// static and instance members.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Read only by RedlineEnabled, which asks it for installation info on every access.
    /// </summary>
    private readonly OfficeInstallationFinder _officeFinder;
    /// <summary>
    /// Read only by PerUserCommunicationEnabled.
    /// </summary>
    private readonly HttpListenerConfig _httpListenerConfig;
    /// <summary>
    /// Supplies ProductName for every tier check; the name is read again on each check and never
    /// cached in this class.
    /// </summary>
    private readonly Validator _validator;

    /// <summary>
    /// The collaborators are stored without null checks, so a null validator only shows up as a
    /// NullReferenceException on the first tier check.
    /// </summary>
    public SafeGuard(Validator validator, OfficeInstallationFinder officeFinder, HttpListenerConfig httpListenerConfig)
    {
        _validator = validator;
        _officeFinder = officeFinder;
        _httpListenerConfig = httpListenerConfig;
    }

    /// <summary>
    /// Uses the same pro test as Setup: pro product names give Legal, and every other name gives
    /// Default.
    /// </summary>
    public CompareToolMode Mode => ProductInfoHelper.IsProductIdPro(_validator.ProductName) ? CompareToolMode.Legal : CompareToolMode.Default;
    
    /// <summary>
    /// Every setting available in the settings form gets parsed here again, since if app has
    /// standard license, settings can be incompetible with our license - hacked configuration
    /// or renewal of license.
    /// </summary>
    public void Setup()
    {
        // Both paths write through SetValueWithoutTelemetry, so calling Setup again re-applies the
        // tier's values over whatever the registry currently holds.
        if (ProductInfoHelper.IsProductIdPro(_validator.ProductName))
            SetupPro();
        else 
            SetupStandard();
    }

    private static void SetupStandard()
    {   
        // no need to change UI state (hiding settings panel), because has action enabled
        FeatureConfigurationRegistry.OutputConfigSettingVisible.SetValueWithoutTelemetry(false);
        // For standard this matches RedlineSettingsVisible, which already returns false through
        // its own pro check.
        FeatureConfigurationRegistry.MarkupSchemeSettingVisible.SetValueWithoutTelemetry(false);
        // Writes false into the registry itself, so any code that reads IsImanageEnabled.Value
        // directly also sees it off, not just the SafeGuard property.
        FeatureConfigurationRegistry.IsImanageEnabled.SetValueWithoutTelemetry(false);

        // change the output config, since standard user can't change it from default, other scenarios aren't considered
        
        ComparisonOutputDto sideBySide = ComparisonOutputDto.Lornetec;
        
        // Lornetec is the only default a standard product may have. If its flag is off, the method
        // logs and throws, and DefaultComparisonOutput keeps its previous value.
        if (FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value)
        {
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(sideBySide);
        }
        else
        {
            const string message = "Side By Side Output is disabled, but it's the only output that Standard user can set...";
            Logger.Error(message);
            throw new InvalidOperationException(message);
        }
    }

    /// <summary>
    /// Each branch writes exactly one default and stops; the first enabled candidate wins. The
    /// configured initial output can be any output whose map entry is true, including ones absent
    /// from the fallback chain, such as DeparturesTable.
    /// </summary>
    private static void SetupPro()
    {
        // no need to change UI state, but has action enabled
        FeatureConfigurationRegistry.OutputConfigSettingVisible.SetValueWithoutTelemetry(true);
        FeatureConfigurationRegistry.MarkupSchemeSettingVisible.SetValueWithoutTelemetry(true);
        

        // change Config Output Default Value to first available output
        string initialOutput = FeatureConfigurationRegistry.InitialComparisonOutput.Value;
        // Enum.TryParse is case-sensitive and also accepts numeric strings. A number with no map
        // key fails the IsOutputAccessible lookup and falls through. Example: "Redline" with
        // IsRedlineOutputEnabled true becomes the default. "TextOnly" with text-only compare
        // disabled falls through to the Redline check.
        if (!string.IsNullOrWhiteSpace(initialOutput) && Enum.TryParse(initialOutput, out ComparisonOutputDto outputValue) && IsOutputAccessible(outputValue))
        {
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(outputValue);
            return;
        }
        else if (FeatureConfigurationRegistry.IsRedlineOutputEnabled.Value)
        {
            // Redline is the first fallback, taken whenever the initial output is blank,
            // unparsable or inaccessible.
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.Redline.ToDto());
            return;
        }
        else
        {
            // Reached only when neither the initial output nor Redline was usable; the nested
            // chain below runs next.
            Logger.Warn("Redline Output is disabled");
        }

        // fallback order : RTC, RDocx, SBS, cry
        if (FeatureConfigurationRegistry.IsTrackChangesWordOutputEnabled.Value)
        {
            Logger.Warn("Tracked Changes Output will be set as default");
            FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.TrackChangesWord.ToDto());
        }
        else
        {
            Logger.Warn("Tracked Changes Output is disabled");
            // Checked only after TrackChangesWord was found disabled.
            if (FeatureConfigurationRegistry.IsRedlineDocxOutputEnabled.Value)
            {
                Logger.Warn("Redline docx Output will be set as default");
                FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.RedlineDocx.ToDto());
            }
            else
            {
                Logger.Warn("Redline docx Output is disabled");
                // This is the last candidate in the chain.
                if (FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value)
                {
                    Logger.Info("Side By Side Output will be used as default");
                    FeatureConfigurationRegistry.DefaultComparisonOutput.SetValueWithoutTelemetry(ComparisonOutput.Lornetec.ToDto());
                }
                else
                {
                    // Throwing here leaves DefaultComparisonOutput unchanged, so the caller of
                    // Setup must handle the failure.
                    const string message = "Side By Side Output is also disabled.";
                    Logger.Error(message);
                    throw new InvalidOperationException(message);
                }
            }
        }
    }

    /// <summary>
    /// Returns a new dictionary on every get, re-reading every flag each time. Callers that index
    /// it several times pay that cost and may see flags change between reads. Only the keys listed
    /// below exist: the indexer throws KeyNotFoundException for other values, while
    /// IsOutputAccessible returns false for them.
    /// </summary>
    public static Dictionary<ComparisonOutputDto, bool> OutputAccessibilityMap
    {
        get
        {
            bool isLornetecAvailable = FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value;
            Logger.Debug($"OutputAccessibilityMap - IsLornetecOutputEnabled.Value = {isLornetecAvailable}");
            
            // NativeOffice counts as available only when both IsNativeOfficeOutputEnabled and
            // ShowNativeInOffice are true.
            return new Dictionary<ComparisonOutputDto, bool> {
            { ComparisonOutputDto.Lornetec, isLornetecAvailable},
            { ComparisonOutputDto.Redline, FeatureConfigurationRegistry.IsRedlineOutputEnabled.Value},
            { ComparisonOutputDto.RedlineDocx, FeatureConfigurationRegistry.IsRedlineDocxOutputEnabled.Value},
            { ComparisonOutputDto.DeparturesTable, FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value},
            { ComparisonOutputDto.TrackChangesWord, FeatureConfigurationRegistry.IsTrackChangesWordOutputEnabled.Value},
            { ComparisonOutputDto.ChangedPages, FeatureConfigurationRegistry.IsChangedPagesOutputEnabled.Value},
            { ComparisonOutputDto.RedlineExcel, FeatureConfigurationRegistry.IsExcelRedlineOutputEnabled.Value},
            { ComparisonOutputDto.RedlinePowerpoint, FeatureConfigurationRegistry.IsPowerPointRedlineOutputEnabled.Value},
            { ComparisonOutputDto.NativeOffice, FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value && FeatureConfigurationRegistry.ShowNativeInOffice.Value},
            { ComparisonOutputDto.TextOnly, FeatureConfigurationRegistry.IsTextOnlyCompareEnabled.Value},};
        }
    }

    /// <summary>
    /// This method only disables outputs that are not available for Standard user, but also checks correct product in some cases (button, file extension...)
    /// </summary>
    public bool IsOutputAccessibleWithLicenseCheck(ComparisonOutput comparisonOutput)
    {
        // Converts the output to its DTO and applies the same tier and flag checks as the DTO
        // overload.
        ComparisonOutputDto outputDto = comparisonOutput.ToDto();
        return IsOutputAccessibleWithLicenseCheck(outputDto);
    }
    
    /// <summary>
    /// This method only disables outputs that are not available for Standard user, but also checks correct product in some cases (button, file extension...)
    /// </summary>
    public bool IsOutputAccessibleWithLicenseCheck(ComparisonOutputDto comparisonOutput)
    {
        // Standard products pass only for Lornetec, and even then only if its flag is on. Example:
        // a standard product asking for Redline gets false even with IsRedlineOutputEnabled true.
        if (comparisonOutput != ComparisonOutputDto.Lornetec && !ProductInfoHelper.IsProductIdPro(_validator.ProductName))
        {
            return false;
        }

        return IsOutputAccessible(comparisonOutput);
    }

    public static bool IsExportAccessible(ArtifactIdentifiers exportId, ENextStepOutputExtension fileExtension)
    {
        // A null result means the identifier has no entry in the export mapping.
        ExportType? exportType = ExportConstants.ExportTypeMapping.GetExportType(exportId);
        // Unmapped identifiers are logged at Info level and reported as not accessible.
        if (exportType == null)
        {
            Logger.Info($"IsExportAccessible - Failed to map exportId '{exportId}' to ExportType");
            return false;
        }

        Logger.Debug($"IsExportAccessible - Checking exportId '{exportId}' (ExportType.{exportType.Value}) with extension {fileExtension}");
        // There is no product-tier check here; access depends only on registry flags. Original and
        // Revised exports are always allowed.
        switch (exportType.Value)
        {
            case ExportType.None:
                return false;
            case ExportType.Original:
                return true;
            case ExportType.Revised:
                return true;
            case ExportType.ChangesReport:
                return FeatureConfigurationRegistry.IsChangesReportEnabled.Value;
            case ExportType.DeparturesTable:
                return FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value;
            // The Redline export depends on the extension: Docx checks the RedlineDocx entry, and
            // any other extension checks the Redline entry.
            case ExportType.Redline:
                return fileExtension == ENextStepOutputExtension.Docx
                    ? OutputAccessibilityMap[ComparisonOutputDto.RedlineDocx]
                    : OutputAccessibilityMap[ComparisonOutputDto.Redline];
            case ExportType.TrackChanges:
                return OutputAccessibilityMap[ComparisonOutputDto.TrackChangesWord];
            // Reads the registry flag directly, so ShowNativeInOffice, which the map's
            // NativeOffice entry also requires, is not consulted here.
            case ExportType.NativeOfficeTrackChanges:
                return FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value;
            case ExportType.ChangedPages:
                return OutputAccessibilityMap[ComparisonOutputDto.ChangedPages];
            // All four side-by-side and highlight variants depend only on the Lornetec entry.
            case ExportType.SideBySide:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
            case ExportType.SideBySideSingleDocument:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
            case ExportType.OriginalWithHighlights:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
            case ExportType.RevisedWithHighlights:
                return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
            case ExportType.AiReadyRedline:
                return FeatureConfigurationRegistry.IsAiReadyRedlineOutputEnabled.Value;
            // Any export type not listed above is treated as inaccessible.
            default:
                return false;
        }
    }

    /// <summary>
    /// Determines whether the output is available based on the configuration settings and is enabled for user though settings UI.
    /// </summary>
    /// <returns><c>true</c> if is output accessible for user; otherwise, <c>false</c>.</returns>
    public static bool IsOutputAccessible(ComparisonOutput comparisonOutput)
    {
        var comparisonOutputDto = comparisonOutput.ToDto();
        return IsOutputAccessible(comparisonOutputDto);
    }

    /// <summary>
    /// Determines whether the output is available based on the configuration settings and is enabled for user though settings UI.
    /// </summary>
    /// <returns><c>true</c> if is output accessible for user; otherwise, <c>false</c>.</returns>
    public static bool IsOutputAccessible(ComparisonOutputDto comparisonOutput)
    {
        // A missing key and a false entry both give false.
        return (OutputAccessibilityMap.TryGetValue(comparisonOutput, out var isAvailable) && isAvailable);
    }

    /// <summary>
    /// Like IsExportAccessible, this ignores the product tier. Default, Original and Modified files
    /// are always accessible, and unlisted types are never accessible.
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
    /// Each integration property requires a pro product and its own flag; for standard products
    /// they are false whatever the registry says.
    /// </summary>
    public bool IsImanageEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && FeatureConfigurationRegistry.IsImanageEnabled.Value;
    public bool IsSharePointEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && FeatureConfigurationRegistry.IsSharePointEnabled.Value;
    public bool IsNetDocsEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && FeatureConfigurationRegistry.NetDocsEnabled.Value;
    public bool IsWorldoxEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && FeatureConfigurationRegistry.IsWorldoxEnabled.Value;
    public bool IsRenvobexEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && FeatureConfigurationRegistry.IsRenvobexEnabled.Value;
    /// <summary>
    /// Takes its flag from the HTTP listener config, not from the registry.
    /// </summary>
    public bool PerUserCommunicationEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && _httpListenerConfig.PerUserCommunicationEnabled;


    /// <summary>
    /// Not gated by tier, unlike OutputConfigSetting below, so it reports whatever Setup or later
    /// code last wrote.
    /// </summary>
    public bool OutputSectionVisible => FeatureConfigurationRegistry.OutputConfigSettingVisible.Value;

    public bool OutputConfigSetting => ProductInfoHelper.IsProductIdPro(_validator.ProductName)
                                       && FeatureConfigurationRegistry.OutputConfigSettingVisible.Value;

    /// <summary>
    /// Queries the Office finder on every read, and only for pro products.
    /// </summary>
    public bool RedlineEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName) && _officeFinder.GetInstallationInfo().Available;

    public bool RedlineSettingsVisible => ProductInfoHelper.IsProductIdPro(_validator.ProductName)
                                       && FeatureConfigurationRegistry.MarkupSchemeSettingVisible.Value;

    public bool IsSettingsIntegrationTabVisible => ProductInfoHelper.IsProductIdPro(_validator.ProductName);

    public bool OcrEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName);
    
    /// <summary>
    /// Also requires that the conversion-engine setting is not read-only.
    /// </summary>
    public bool DocxConversionEngineEnabled => ProductInfoHelper.IsProductIdPro(_validator.ProductName)
                                               && !Configuration.Settings.DocxToPdfConversionEngine.IsReadOnly;

    /// <summary>
    /// Inherits the pro check through IsImanageEnabled and then adds the auto-login flag.
    /// </summary>
    public bool ImanageAutoLogInEnabled => IsImanageEnabled && FeatureConfigurationRegistry.ImanageAutoLogInEnabled.Value;

    // Used in compare profiles including single compare compare profiles
    public void ValidateRedlineProfile(RedlineProfileSettings redlineProfileSettings)
    {
        // Pro products keep their settings untouched.
        if (ProductInfoHelper.IsProductIdPro(_validator.ProductName))
            return;

        // For standard products the passed object is changed in place: the markup scheme and
        // author option go back to defaults, the custom author is cleared and the author dropdown
        // is hidden.
        redlineProfileSettings.RedlineMarkupScheme = Docx.Common.Settings.RedlineSettings.Default;
        redlineProfileSettings.DefaultAuthorCustomOptionValue = string.Empty;
        redlineProfileSettings.DefaultAuthorOption = RedlineDefaultAuthorOptions.Default;
        redlineProfileSettings.DefaultAuthorLauncherDropdownVisible = false;
    }

    /// <summary>
    /// Pro products accept every descriptor. For standard products only the descriptor's
    /// ComparisonType matters; its other settings are not checked.
    /// </summary>
    public bool IsValid(CompareDescriptor compareDescriptor)
    {
        if (ProductInfoHelper.IsProductIdPro(_validator.ProductName))
            return true;

        // standard user can't use other compare type than side by side
        return compareDescriptor.ComparisonType == ComparisonOutput.Lornetec;
    }
}
