using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.BackgroundWorker.Models;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.InputFile;
using Lornetec.CompareTool.Profiles;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Ioc;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareRunner;
using Lornetec.Ioc;
using log4net;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.Local;
using Lornetec.Utilities.NetStandard.Logging;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Text;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement
{
    /// <summary>
    /// Service responsible for launching background comparison jobs without UI.
    /// This service handles the end-to-end process of creating comparison contexts,
    /// registering passwords, and starting the comparison execution in a child scope.
    /// </summary>
    public class BackgroundComparisonService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundComparisonService));

        private readonly IRedlineProfilesService _redlineProfilesService;
        private readonly InputPasswordProvider _inputPasswordProvider;
        private readonly IocContainer _container;
        private readonly IInputResourceIdentifierResolverService _resourceResolverService;
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;

        public BackgroundComparisonService(IRedlineProfilesService redlineProfilesService, InputPasswordProvider inputPasswordProvider, IocContainer container, IInputResourceIdentifierResolverService resourceResolverService, IDesktopSettingsProvider desktopSettingsProvider)
        {
            _redlineProfilesService = redlineProfilesService;
            _inputPasswordProvider = inputPasswordProvider;
            _container = container;
            _resourceResolverService = resourceResolverService;
            _desktopSettingsProvider = desktopSettingsProvider;
        }

        /// <summary>
        /// Launches a background comparison job from the provided launcher parameters.
        /// Returns BackgroundJobLaunchResult with job ID on success, or error message on failure.
        /// </summary>
        public async Task<BackgroundJobLaunchResult> LaunchBackgroundComparisonAsync(IComparisonLauncherParams launcherParams)
        {
            try
            {
                Log.Info("Starting background comparison without UI");

                // Create comparison descriptor based on action configuration
                var descriptor = launcherParams.QuickCompareAction?.Descriptor ?? new CompareDescriptor(ComparisonOutput.RedlineDocx, ExporterId.File);
                // When the action supplies no descriptor, the comparison defaults to DOCX output
                // with the DOCX exporter.
                Log.Info($"LaunchBackgroundComparison - CompareDescriptor: {descriptor.ComparisonType}");

                // Create comparison context following the same pattern as main comparison manager
                var comparisonContext = CreateComparisonContextFromParams(launcherParams, descriptor, isHeadlessMode: true);

                // Register passwords from URL parameters if provided
                // This enables batch mode to pass passwords without interactive dialogs
                {
                    // Passwords are registered before the child scope is built, so they are
                    // already present when preparation validates them. Empty or null passwords are
                    // skipped rather than registered.
                    if (launcherParams is ComparisonPairLauncherParams pairParams)
                    {
                        if (!string.IsNullOrEmpty(pairParams.OlderPassword))
                        {
                            _inputPasswordProvider.Add(comparisonContext.LeftInput, pairParams.OlderPassword);
                            Log.Debug($"Registered older file password from URL");
                        }

                        if (!string.IsNullOrEmpty(pairParams.NewerPassword))
                        {
                            _inputPasswordProvider.Add(comparisonContext.RightInput, pairParams.NewerPassword);
                            Log.Debug($"Registered newer file password from URL");
                        }
                    }
                }

                // Create execution context module
                var comparisonExecutionContextModule = new ComparisonExecutionContextModule(comparisonContext, descriptor);

                // The child scope is owned by whichever path finishes last: the background task
                // disposes it in its finally, and the preparation-failure branches below also
                // dispose it, so on those paths Dispose can run twice on the same scope.
                var childScope = _container.StartChildScope(comparisonExecutionContextModule);

                var manager = childScope.Resolve<ComparisonExecutionManager>();
                // The job ID is read before the task starts so both the task and the error paths
                // log and return the same ID.
                var jobId = comparisonContext.Settings.Id.Value;

                // Start background execution
                _ = Task.Run(async () =>
                {
                    try
                    {
                        Log.Info($"Starting background comparison execution for job {jobId}");
                        // CancellationToken.None means a started background job cannot be
                        // cancelled through this path.
                        await manager.RunComparison(CancellationToken.None);
                        Log.Info($"Background comparison completed successfully for job {jobId}");
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Background comparison failed for job {jobId}: {ex.Message}", ex);
                    }
                    finally
                    {
                        childScope.Dispose();
                        Log.Debug($"Background comparison child scope disposed for job {jobId}");
                    }
                });

                // Wait for preparation to complete (including password validation)
                // This ensures password errors are detected before returning to caller
                try
                {
                    Log.Debug($"Waiting for password validation to complete for job {jobId}");
                    // Awaiting PreparationCompleted is what lets a bad password surface
                    // synchronously as an error result instead of only in the log; if this await
                    // were removed every launch would report success.
                    await manager.PreparationCompleted.ConfigureAwait(false);
                    Log.Info($"Password validation passed for job {jobId}, comparison continuing in background");
                    return BackgroundJobLaunchResult.Success(jobId);
                }
                catch (InvalidOperationException ex) when (ex.Message.StartsWith("ERR:", StringComparison.Ordinal))
                {
                    // Password error occurred - clean up and return error synchronously
                    Log.Info($"Password error detected during launch for job {jobId}, returning synchronously");
                    childScope.Dispose();
                    return BackgroundJobLaunchResult.Error(ex.Message);
                }
                catch (Exception ex)
                {
                    // Unexpected error - clean up and rethrow
                    Log.Error($"Error during document preparation for job {jobId}: {ex.Message}", ex);
                    childScope.Dispose();
                    // The rethrow is caught by the outer handler, so the caller still receives an
                    // Error result rather than an exception.
                    throw;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to launch background comparison: {ex.Message}", ex);
                return BackgroundJobLaunchResult.Error($"Failed to launch background comparison: {ex.Message}");
            }
        }

        /// <summary>
        /// Synchronous wrapper for LaunchBackgroundComparisonAsync.
        /// </summary>
        public BackgroundJobLaunchResult LaunchBackgroundComparison(IComparisonLauncherParams launcherParams)
        {
            // Blocks the calling thread until preparation finishes; the comparison itself
            // continues after this returns.
            return LaunchBackgroundComparisonAsync(launcherParams).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Creates ComparisonContext from launcher parameters (supports two-file comparisons).
        /// </summary>
        private ComparisonContext CreateComparisonContextFromParams(IComparisonLauncherParams launcherParams, CompareDescriptor descriptor, bool isHeadlessMode = false)
        {
            switch (launcherParams)
            {
                case ComparisonPairLauncherParams pairParams:
                    // Create input files first (needed for ComparisonLaunchSettings constructor)
                    var olderInputFile = CreateInputFileFromPath(pairParams.OlderResourceIdentifier);
                    var newerInputFile = CreateInputFileFromPath(pairParams.NewerResourceIdentifier);

                    // Create settings with user-specified profile name and description
                    var settings = new ComparisonLaunchSettings(
                        CompareSelectorSessionId.Create(),
                        GetProfileForComparison(pairParams.ProfileName).ToRedlineProfile(),
                        descriptor,
                        false, // merge overlapping words flag
                        OcrUiOption.Yes, // Default OCR setting for background comparisons
                        null, // Description
                        pairParams.HideChanges,
                        false, // HideDocumentBImages
                        isHeadlessMode, // skipPostComparisonGuiActions - true for web/command line modes
                        true, // suppressOcrLicensePrompt - headless mode shouldn't open GUI onboarding wizard
                        StripPdfLineNumbers: _desktopSettingsProvider.StripPdfLineNumbersGlobal, // From desktop settings
                        WordOpenMode: _desktopSettingsProvider.WordOpenMode // From desktop settings
                    );

                    // Log the effective descriptor after ComparisonLaunchSettings constructor processes it
                    Log.Info($"CreateComparisonContextFromParams - Final Descriptor: {descriptor.ComparisonType}");

                    return new ComparisonContext(
                        olderInputFile,
                        newerInputFile,
                        settings,
                        pairParams.OlderSelectionJson,
                        pairParams.NewerSelectionJson);

                default:
                    // Only two-file pair parameters are supported; any other params type ends as
                    // an Error result via the outer catch.
                    throw new NotSupportedException($"Background comparison not supported for launcher params type: {launcherParams.GetType().Name}");
            }
        }

        /// <summary>
        /// Creates an IInputFile from a resource identifier string. Resolves the identifier via IInputResourceIdentifierResolverService;
        /// both older and newer sides must be specified (no defaults or fallbacks).
        /// </summary>
        internal IInputFile CreateInputFileFromPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException("Resource identifier cannot be null or empty; both older and newer files must be specified for comparison.", nameof(filePath));

            // A non-null result from the resolver wins; only a null result falls through to
            // treating the identifier as a local path.
            var resolved = _resourceResolverService.Resolve(filePath);
            if (resolved != null)
            {
                Log.Info($"Resolved resource identifier '{LogSanitizer.LogFilePath(LinkRedaction.ForLog(filePath))}' to {resolved.GetType().Name} for background comparison");
                return resolved;
            }

            // Path-like URI (e.g. file://...) that no plugin resolved - fall back to local file
            return new LocalInputFile(filePath);
        }

        /// <summary>
        /// Gets the profile settings to use for comparison.
        /// If a profile name is specified, tries to load that specific profile.
        /// If the profile is not found or no profile is specified, uses the user's default profile.
        /// </summary>
        private RedlineProfileSettings GetProfileForComparison(string profileName)
        {
            // Profile loading never throws to the caller: any failure yields a new
            // RedlineProfileSettings built with its default constructor.
            try
            {
                RedlineProfileSettings profileToUse;
                if (!string.IsNullOrEmpty(profileName))
                {
                    Log.Info($"Attempting to load profile: {profileName}");

                    // Try to get the specified profile first
                    profileToUse = _redlineProfilesService.GetProfile(profileName);

                    // Check if we actually got the requested profile or a fallback
                    if (profileToUse.Name != profileName)
                    {
                        Log.Warn($"Requested profile '{profileName}' not found, using fallback: {profileToUse.Name}");
                    }
                    else
                    {
                        Log.Info($"Successfully loaded profile: {profileName}");
                    }
                }
                else
                {
                    Log.Info("No profile specified, using default profile");
                    profileToUse = _redlineProfilesService.GetDefaultProfile();
                }

                // Log the global filename output pattern that will be used
                Log.Info($"Using profile '{profileToUse.Name}' with global FilenameOutputFormat: '{FrontendConfigurationRegistry.OutputFilenamePatternGlobal.Value}'");

                return profileToUse;
            }
            catch (Exception ex)
            {
                Log.Error($"Error loading profile '{profileName}', falling back to basic default: {ex.Message}", ex);

                // Ultimate fallback - create basic default profile
                var basicProfile = new RedlineProfileSettings();
                return basicProfile;
            }
        }
    }

    /// <summary>
    /// Extension methods for BackgroundComparisonType conversion to canonical artifact identifiers.
    /// </summary>
    public static class BackgroundComparisonTypeExtensions
    {
        /// <summary>
        /// Converts BackgroundComparisonType to its corresponding ArtifactIdentifier string.
        /// </summary>
        public static string ToStringValue(this BackgroundComparisonType type)
        {
            // Adding an enum member without extending these switches makes the conversion throw
            // ArgumentOutOfRangeException at runtime.
            return type switch
            {
                BackgroundComparisonType.Redline => ArtifactIdentifiers.RedlineDocx.ToStringValue(),
                BackgroundComparisonType.SideBySide => ArtifactIdentifiers.SideBySide.ToStringValue(),
                BackgroundComparisonType.TrackChanges => ArtifactIdentifiers.TrackChanges.ToStringValue(),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown BackgroundComparisonType value")
            };
        }

        /// <summary>
        /// Converts BackgroundComparisonType to URL format string (for internal system use).
        /// </summary>
        public static string ToUrlFormat(this BackgroundComparisonType type)
        {
            return type switch
            {
                BackgroundComparisonType.Redline => "redline",
                BackgroundComparisonType.SideBySide => "side-by-side",
                BackgroundComparisonType.TrackChanges => "track-changes",
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown BackgroundComparisonType value")
            };
        }

        /// <summary>
        /// Converts a string back to BackgroundComparisonType.
        /// Supports both canonical artifact identifiers and URL format.
        /// </summary>
        public static BackgroundComparisonType FromString(string typeString)
        {
            // Canonical identifiers are checked before the URL strings; if a canonical value
            // equalled one of the URL strings, the earlier arm would match first. Matching is
            // exact and case-sensitive, and null or unknown input throws ArgumentException.
            return typeString switch
            {
                // Canonical artifact identifiers
                var s when s == ArtifactIdentifiers.RedlineDocx.ToStringValue() => BackgroundComparisonType.Redline,
                var s when s == ArtifactIdentifiers.SideBySide.ToStringValue() => BackgroundComparisonType.SideBySide,
                var s when s == ArtifactIdentifiers.TrackChanges.ToStringValue() => BackgroundComparisonType.TrackChanges,

                // URL format (for backward compatibility with internal URL parsing)
                "redline" => BackgroundComparisonType.Redline,
                "side-by-side" => BackgroundComparisonType.SideBySide,
                "track-changes" => BackgroundComparisonType.TrackChanges,

                _ => throw new ArgumentException($"Unknown comparison type: {typeString}", nameof(typeString))
            };
        }
    }
}
