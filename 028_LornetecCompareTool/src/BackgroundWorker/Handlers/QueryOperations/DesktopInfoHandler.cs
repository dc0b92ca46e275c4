using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Lornetec.CompareTool.Activation;
using static Lornetec.CompareTool.BackgroundWorker.Core.IpcMessage;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonInputValidation;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Lornetec.Velopack;
using Lornetec.CompareTool.BackgroundWorker.Core;

namespace Lornetec.CompareTool.BackgroundWorker.Handlers.QueryOperations
{
    /// <summary>
    /// Handles retrieval of comprehensive desktop application capabilities.
    /// This provides web applications with detailed information about available comparison types,
    /// supported features, file format combinations, and validation limits.
    /// </summary>
    public class DesktopInfoHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DesktopInfoHandler));

        private readonly IDesktopSettingsProvider desktopSettingsProvider;
        private readonly Func<LicensedFeatures> licensedFeatures;
        private readonly IChannelManager? channelManager;

        public DesktopInfoHandler(
            IDesktopSettingsProvider desktopSettingsProvider,
            Func<LicensedFeatures> licensedFeatures,
            IChannelManager? channelManager = null)
        {
            this.desktopSettingsProvider = desktopSettingsProvider;
            this.licensedFeatures = licensedFeatures;
            this.channelManager = channelManager;
        }

        /// <summary>
        /// Handles messages that query for complete desktop application capabilities.
        /// Provides comprehensive information about available comparison types, features,
        /// file format support, and validation limits for client applications.
        /// </summary>
        public IpcMessageResponse Handle(IpcMessage.GetDesktopInfoQuery query)
        {
            try
            {
                Log.Debug($"Desktop info query");

                // Resolved on every request, so a version change is reported without a restart.
                var currentVersion = ResolveCurrentVersion();
                
                // Get current license capabilities
                var capabilities = GetCurrentCapabilities();
                
                Log.Debug($"Detected capabilities for current license/configuration: " +
                    $"{capabilities.ComparisonTypes.Count} comparison types, " +
                    $"{capabilities.FormatComparisonMatrix.Count} format-comparison combinations, " +
                    $"{capabilities.Features.Count} features, " +
                    $"{capabilities.DmsIntegrations.Count} DMS integrations");
                
                // Anonymous object: the property names here are the JSON field names clients read,
                // so renaming them changes the wire format.
                var jsonResponse = JsonSerializer.Serialize(new
                {
                    version = currentVersion,
                    releaseChannel = ResolveReleaseChannelString(),
                    bgVersion = "2.0.0",
                    capabilities,
                    uiCulture = CultureInfo.CurrentUICulture.Name,
                    mcpEnabled = FeatureConfigurationRegistry.McpEnabled.Value
                });

                return new IpcMessageResponse.ContentResponse(jsonResponse);
            }
            catch (Exception ex)
            {
                Log.Error($"Error in desktop info query: {ex.Message}", ex);
                // Failures go back as a Failed response with the message instead of escaping to
                // the IPC layer.
                return new IpcMessageResponse.Failed($"Desktop info query failed: {ex.Message}");
            }
        }

        private static string ResolveCurrentVersion()
        {
            // Use VersionProvider to get the user-visible version, falling back to the executing assembly's version.
            try
            {
                // Any failure falls back to the assembly version, and to "unknown" when that has
                // none, so a version is always returned.
                return ChannelHelper.FormatVersion(VersionProvider.CurrentVersion, VersionProvider.CurrentReleaseChannel);
            }
            catch (Exception ex)
            {
                Log.Debug($"Could not resolve installed version: {ex.Message}");
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "unknown";
            }
        }

        private string? ResolveReleaseChannelString()
        {
            try
            {
                // Null channel manager or null channel both yield null without throwing.
                return channelManager?.GetCurrentChannel()?.ToWireString();
            }
            catch (Exception ex)
            {
                Log.Debug($"Could not resolve release channel: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Gets current desktop capabilities based on license and settings.
        /// This method is called on every desktop-info request to return real-time capabilities.
        /// </summary>
        private DesktopCapabilities GetCurrentCapabilities()
        {
            var caps = new DesktopCapabilities();

            // Read again on every call, so a licence change is seen on the next query.
            var features = licensedFeatures();
            bool isLegalMode = features.IsLegalMode;

            // Base comparison types available in all installations
            caps.ComparisonTypes.Add("side-by-side");

            // Legal-only redline features
            if (isLegalMode && features.RedlineSettingsVisible)
            {
                // Both types need legal mode and visible redline settings; track-changes is never
                // offered without redline.
                caps.ComparisonTypes.Add("redline");
                caps.ComparisonTypes.Add("track-changes"); // For track changes analysis
            }

            // Determine input formats supported by comparison types
            var supportedFormats = new List<string>
            {
                // Base formats available in all installations
                "docx", "doc", "pdf", "txt", "rtf", "odt"
            };

            // The following formats are only supported in legal mode
            if (isLegalMode)
            {
                // These formats are only listed in legal mode; outside it they also never reach
                // the matrix below.
                supportedFormats.AddRange(new[]
                {
                    // Spreadsheet formats
                    "xlsx", "xls", "xlsm", "csv",
                    // PowerPoint formats
                    "pptx", "ppt", "pptm"
                });
            }

            // Feature availability based on licensing and user settings
            if (features.OcrEnabled)
            {
                caps.Features.Add("ocr");
            }

            // Local file path access - always available in desktop app mode
            caps.Features.Add("local-file-paths");

            // Statistics reporting - check both license and user setting
            if (features.CommunicationEnabled && desktopSettingsProvider.SendStatistics)
            {
                // Both the licence and the user setting must allow it; either one being off
                // removes both entries.
                caps.Features.Add("statistics-reporting");
                caps.Features.Add("statistics-endpoint");
            }

            // Error reporting - independent of license, user-controlled
            if (desktopSettingsProvider.ErrorReporting)
            {
                // Depends only on the user setting, so it is reported even in non-legal mode.
                caps.Features.Add("error-reporting");
                caps.Features.Add("error-endpoint");
            }

            // DMS Integrations - only in legal mode
            if (isLegalMode)
            {
                // Each integration is checked on its own; none are reported outside legal mode,
                // whatever the licence flags say.
                if (features.ImanageEnabled)
                {
                    caps.DmsIntegrations.Add("imanage");
                }
                if (features.SharePointEnabled)
                {
                    caps.DmsIntegrations.Add("sharepoint");
                }
                if (features.NetDocsEnabled)
                {
                    caps.DmsIntegrations.Add("netdocuments");
                }
                if (features.RenvobexEnabled)
                {
                    caps.DmsIntegrations.Add("renvobex");
                }
                if (features.QuaritraEnabled)
                {
                    caps.DmsIntegrations.Add("quaritra");
                }
                if (features.WorldoxEnabled)
                {
                    caps.DmsIntegrations.Add("worldox");
                }
            }

            // Build format-specific comparison support matrix
            BuildFormatComparisonMatrix(caps, supportedFormats);

            // Set current validation limits
            caps.ValidationLimits = new ValidationLimits
            {
                MaxFileSizeBytes = 52428800, // 50MB - fixed application limit
                MinTextLengthChars = 3,
                MaxTextLengthChars = 100000
            };

            return caps;
        }

        /// <summary>
        /// Builds the format-specific comparison support matrix.
        /// Uses RedlineFileExtensions to determine which formats
        /// support which types of comparisons (side-by-side, redline, track-changes).
        /// </summary>
        private static void BuildFormatComparisonMatrix(DesktopCapabilities caps, List<string> supportedFormats)
        {
            foreach (var format in supportedFormats)
            {
                // A fresh list per format, so one format's types never leak into another's entry.
                var supportedComparisons = new List<string>();

                // Parse the format string back to FileExtension enum
                if (Enum.TryParse<FileExtension>(format, true, out var extension))
                {
                    // Check side-by-side support: Can be converted to PDF
                    if (caps.ComparisonTypes.Contains("side-by-side") &&
                        RedlineFileExtensions.IsConvertibleToPdf(extension))
                    {
                        supportedComparisons.Add("side-by-side");
                    }

                    // Check redline support: Can be converted to DOCX
                    if (caps.ComparisonTypes.Contains("redline") && 
                        RedlineFileExtensions.IsConvertibleToDocx(extension))
                    {
                        supportedComparisons.Add("redline");
                    }

                    // Check track-changes support: Has extension-specific track changes parameters
                    if (caps.ComparisonTypes.Contains("track-changes") && 
                        RedlineFileExtensions.IsTrackChangesExtension(extension))
                    {
                        supportedComparisons.Add("track-changes");
                    }

                    // Only add entry if we have valid comparison options
                    if (supportedComparisons.Count > 0)
                    {
                        // Indexer assignment, so a duplicate format in the list replaces the
                        // earlier entry instead of throwing.
                        caps.FormatComparisonMatrix[format] = supportedComparisons.ToArray();
                    }
                }
            }
        }

    }

    /// <summary>
    /// Complete desktop application capabilities including comparison types, features, and supported formats.
    /// This structure provides web applications with all information needed to properly configure
    /// their UI and validation processes.
    /// All content is hardcoded into the application - no external information queries are performed.
    /// </summary>
    public class DesktopCapabilities
    {
        /// <summary>
        /// Available comparison types: "side-by-side", "redline", "track-changes"
        /// </summary>
        public List<string> ComparisonTypes { get; set; } = new();

        /// <summary>
        /// Available features: "ocr", "local-file-paths", "statistics-reporting", "statistics-endpoint", "error-reporting", "error-endpoint"
        /// </summary>
        public List<string> Features { get; set; } = new();

        /// <summary>
        /// Available Document Management System integrations (legal mode only): "imanage", "sharepoint", "netdocuments", "renvobex", "quaritra", "worldox"
        /// </summary>
        public List<string> DmsIntegrations { get; set; } = new();

        /// <summary>
        /// Mapping of supported formats to their available comparison types.
        /// Key: input file format (e.g., "txt", "docx", "pdf")
        /// Value: array of comparison types that this format supports based on RedlineFileExtensions
        /// Example: "txt" -> ["side-by-side", "redline"] (can be converted to PDF and DOCX)
        /// </summary>
        public Dictionary<string, string[]> FormatComparisonMatrix { get; set; } = new();

        /// <summary>
        /// Current file validation constraints
        /// </summary>
        public ValidationLimits ValidationLimits { get; set; } = new ValidationLimits();
    }

    /// <summary>
    /// File validation limits and constraints.
    /// These are fixed application constraints.
    /// </summary>
    public class ValidationLimits
    {
        /// <summary>
        /// Maximum file size in bytes.
        /// </summary>
        public long MaxFileSizeBytes { get; set; } = 52428800; // 50MB - fixed application limit

        /// <summary>
        /// Minimum text length for text-based inputs.
        /// </summary>
        public int MinTextLengthChars { get; set; } = 3;

        /// <summary>
        /// Maximum text length for text-based inputs.
        /// </summary>
        public int MaxTextLengthChars { get; set; } = 100000;
    }
}
