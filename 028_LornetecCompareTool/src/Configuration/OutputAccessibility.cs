using System.Collections.Generic;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.SettingsUi;
using ElraVan.WebHost;
using QuickCompareSettings = Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.Configuration
{
    using log4net;

    /// <summary>
    /// Provides centralized access to output accessibility based on feature configuration.
    /// All accessibility checks should go through this class to ensure consistency.
    /// </summary>
    public static class OutputAccessibility
    {
        private static readonly ILog LogInstance = LogManager.GetLogger(typeof(OutputAccessibility));
        
        /// <summary>
        /// Gets the complete accessibility mapping for all output types.
        /// </summary>
        public static Dictionary<ComparisonOutputDto, bool> OutputAccessibilityMap
        {
            // Rebuilt from the registry on every access, so flag changes show up immediately.
            // Callers that index it several times pay for each rebuild.
            get
            {
                bool lornetecEnabled = FeatureConfigurationRegistry.IsLornetecOutputEnabled.Value;
                LogInstance.Debug($"OutputAccessibilityMap - IsLornetecOutputEnabled.Value = {lornetecEnabled}");
                
                return new Dictionary<ComparisonOutputDto, bool>
                {
                    { ComparisonOutputDto.Lornetec, lornetecEnabled },
                    { ComparisonOutputDto.Redline, FeatureConfigurationRegistry.IsRedlineOutputEnabled.Value },
                    { ComparisonOutputDto.RedlineDocx, FeatureConfigurationRegistry.IsRedlineDocxOutputEnabled.Value },
                    { ComparisonOutputDto.DeparturesTable, FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value },
                    { ComparisonOutputDto.TrackChangesWord, FeatureConfigurationRegistry.IsTrackChangesWordOutputEnabled.Value },
                    { ComparisonOutputDto.ChangedPages, FeatureConfigurationRegistry.IsChangedPagesOutputEnabled.Value },
                    { ComparisonOutputDto.RedlineExcel, FeatureConfigurationRegistry.IsExcelRedlineOutputEnabled.Value },
                    { ComparisonOutputDto.RedlinePowerpoint, FeatureConfigurationRegistry.IsPowerPointRedlineOutputEnabled.Value },
                    { ComparisonOutputDto.NativeOffice, FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value && FeatureConfigurationRegistry.ShowNativeInOffice.Value },
                    { ComparisonOutputDto.TextOnly, FeatureConfigurationRegistry.IsTextOnlyCompareEnabled.Value }
                };
            }
        }

        /// <summary>
        /// Checks if an export is accessible based on feature configuration.
        /// Perform this check once at the confirmation stage to avoid per-export checks later.
        /// </summary>
        /// <param name="exportId">The artifact identifier being exported</param>
        /// <param name="fileExtension">The file extension being exported</param>
        /// <returns>True if the export is accessible, false otherwise</returns>
        public static bool IsExportAccessible(ArtifactIdentifiers exportId, ENextStepOutputExtension fileExtension)
        {
            // An artifact with no ExportType mapping is treated as not accessible rather than
            // raising an error.
            ExportType? exportType = ExportConstants.ExportTypeMapping.GetExportType(exportId);
            if (!exportType.HasValue)
            {
                LogInstance.Info($"IsExportAccessible - Failed to map exportId '{exportId}' to ExportType");
                return false;
            }
            LogInstance.Debug($"IsExportAccessible - Checking exportId '{exportId}' (ExportType.{exportType.Value}) with extension {fileExtension}");
            switch (exportType.Value)
            {
                case ExportType.None:
                {
                    return false;
                }

                case ExportType.Original:
                {
                    return true; // Original export is always accessible
                }

                case ExportType.Revised:
                {
                    return true; // Revised export is always accessible
                }

                case ExportType.ChangesReport:
                {
                    return FeatureConfigurationRegistry.IsChangesReportEnabled.Value;
                }

                case ExportType.DeparturesTable:
                {
                    return FeatureConfigurationRegistry.IsDeparturesTableOutputEnabled.Value;
                }

                // Only DOCX uses the separate RedlineDocx flag; PDF, PPTX, XLSX and every other
                // extension use the general Redline flag.
                case ExportType.Redline:
                    {
                        if (fileExtension == ENextStepOutputExtension.Docx)
                        {
                            return OutputAccessibilityMap[ComparisonOutputDto.RedlineDocx];
                        }

                        return OutputAccessibilityMap[ComparisonOutputDto.Redline];
                    }

                case ExportType.TrackChanges:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.TrackChangesWord];
                }

                // Unlike the NativeOffice map entry, this case ignores ShowNativeInOffice.
                case ExportType.NativeOfficeTrackChanges:
                {
                    return FeatureConfigurationRegistry.IsNativeOfficeOutputEnabled.Value;
                }

                case ExportType.ChangedPages:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.ChangedPages];
                }

                // All the side-by-side and highlight exports depend on the Lornetec output flag.
                case ExportType.SideBySide:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
                }

                case ExportType.SideBySideSingleDocument:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
                }

                case ExportType.OriginalWithHighlights:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
                }

                case ExportType.RevisedWithHighlights:
                {
                    return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
                }

                // The AI-ready redline has no entry in the map, so it reads its flag directly.
                case ExportType.AiReadyRedline:
                {
                    return FeatureConfigurationRegistry.IsAiReadyRedlineOutputEnabled.Value;
                }

                default:
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Checks if a specific output (by ComparisonOutput type) is accessible based on feature configuration.
        /// </summary>
        /// <param name="comparisonOutput">The output type to check</param>
        /// <returns>True if the output is accessible, false otherwise</returns>
        public static bool IsOutputAccessible(ComparisonOutput comparisonOutput)
        {
            return IsOutputAccessible(comparisonOutput.ToDto());
        }

        /// <summary>
        /// Checks if a specific output (by ComparisonOutputDto type) is accessible based on feature configuration.
        /// </summary>
        /// <param name="comparisonOutput">The output type to check</param>
        /// <returns>True if the output is accessible, false otherwise</returns>
        public static bool IsOutputAccessible(ComparisonOutputDto comparisonOutput)
        {
            // A value missing from the map, such as TextOnly's siblings not listed, counts as not
            // accessible.
            return OutputAccessibilityMap.TryGetValue(comparisonOutput, out bool isAccessible) && isAccessible;
        }

        /// <summary>
        /// Checks if a compare file type is accessible based on feature configuration.
        /// </summary>
        /// <param name="fileType">The file type to check</param>
        /// <returns>True if the file type is accessible, false otherwise</returns>
        public static bool IsFileTypeAccessible(QuickCompareSettings.CompareFileType fileType)
        {
            switch (fileType)
            {
                // The source-document types and the default are always allowed.
                case QuickCompareSettings.CompareFileType.Default:
                case QuickCompareSettings.CompareFileType.Original:
                case QuickCompareSettings.CompareFileType.Modified:
                    return true;

                case QuickCompareSettings.CompareFileType.TrackChanges:
                    return OutputAccessibilityMap[ComparisonOutputDto.TrackChangesWord];

                case QuickCompareSettings.CompareFileType.ChangedPages:
                    return OutputAccessibilityMap[ComparisonOutputDto.ChangedPages];
                
                case QuickCompareSettings.CompareFileType.Redline:
                    return OutputAccessibilityMap[ComparisonOutputDto.Redline];
                
                case QuickCompareSettings.CompareFileType.RedlineDocx:
                    return OutputAccessibilityMap[ComparisonOutputDto.RedlineDocx];
                
                case QuickCompareSettings.CompareFileType.SideBySide:
                    return OutputAccessibilityMap[ComparisonOutputDto.Lornetec];
                
                case QuickCompareSettings.CompareFileType.DeparturesTable:
                    return OutputAccessibilityMap[ComparisonOutputDto.DeparturesTable];
                
                default:
                    return false;
            }
        }
    }
}
