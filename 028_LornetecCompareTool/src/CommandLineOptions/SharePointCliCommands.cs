/*
 * Runs headless SharePoint diagnostics or URL resolution from command-line flags, writes the
 * result to a file or stdout, then terminates the process. HandleAndExitIfRequested checks the
 * diagnose flag first and the resolve flag second. Each branch gets its service from the IoC
 * container and blocks on the async call. It then maps the outcome to an exit code, releases the
 * single-instance mutex when the caller holds it, and calls Environment.Exit. With neither flag
 * set it returns without side effects.
 */
using Lornetec.Dms.SharePoint.Resolution;
using Lornetec.Dms.SharePoint.Telemetry;
using Lornetec.Identity;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Lornetec.CompareTool.CommandLineOptions
{
    /// <summary>
    /// Headless CLI handlers for SharePoint integration.
    /// </summary>
    public static class SharePointCliCommands
    {
        /// <summary>
        /// If a SharePoint CLI verb was provided, handles it and terminates the process with the result's
        /// exit code. Returns normally otherwise, letting the caller continue with the normal UI launch.
        /// </summary>
        /// <remarks>
        /// The single-instance mutex is released explicitly before the process is terminated.
        /// </remarks>
        public static void HandleAndExitIfRequested(OtherDesktopOptions otherOptions, bool isSingleInstance)
        {
            // This branch ends in Environment.Exit, so a run that also passes a resolve URL never
            // reaches the resolve branch.
            if (otherOptions.DiagnoseSharePoint)
            {
                int exitCode;
                try
                {
                    // GetAwaiter().GetResult() blocks this thread until the dump finishes and
                    // rethrows the original exception rather than an AggregateException.
                    var json = IocContainer.Instance.Get<IDiagnosticsService>().DumpAsJsonAsync(CancellationToken.None).GetAwaiter().GetResult();
                    // The name carries a UTC timestamp to the second, so two runs within the same
                    // second target the same path, and WriteAllText overwrites the earlier dump.
                    var outputPath = Path.Combine(
                        Path.GetTempPath(),
                        $"sharepoint-diagnose-{DateTime.UtcNow:yyyyMMdd-HHmmss}.json");
                    File.WriteAllText(outputPath, json);
                    Console.Out.WriteLine($"SharePoint diagnostics written to: {outputPath}");
                    exitCode = 0;
                }
                catch (Exception ex)
                {
                    // Only the exception message is printed, as plain text on stderr, and the exit
                    // code becomes 1.
                    Console.Error.WriteLine("Diagnose-sharepoint failed: " + ex.Message);
                    exitCode = 1;
                }
                finally
                {
                    // The release sits in finally so it runs after both success and failure,
                    // before Environment.Exit ends the process.
                    if (isSingleInstance)
                    {
                        AppSynchronization.ReleaseSingleInstanceMutex();
                    }
                }

                Environment.Exit(exitCode);
            }

            // An empty string counts as not requested, so only a non-empty value triggers
            // resolution.
            if (!string.IsNullOrEmpty(otherOptions.ResolveSharePointUrl))
            {
                int exitCode;
                try
                {
                    var resolver = IocContainer.Instance.Get<IFileResolver>();
                    // Requests resolution without interactive sign-in, not user-initiated, and
                    // with no parent window for any dialog.
                    var interactiveContext = new IdentityAuthContext
                    {
                        ParentWindowHandle = IntPtr.Zero,
                        AllowInteractive = false,
                        UserInitiated = false,
                    };
                    var result = resolver.ResolveAsync(otherOptions.ResolveSharePointUrl!, interactiveContext, CancellationToken.None).GetAwaiter().GetResult();

                    // Each outcome becomes an anonymous object whose property names become the
                    // JSON keys; a resolver Failure still counts as a handled result and exits
                    // with 0, and any unmatched result type is reported as "unknown".
                    object payload = result switch
                    {
                        Result<ResolvedFile, ResolutionFailureReason>.Success s => new
                        {
                            kind = "success",
                            driveId = s.Value.DriveId,
                            itemId = s.Value.ItemId,
                            webUrl = s.Value.WebUrl?.AbsoluteUri,
                            displayName = s.Value.DisplayName,
                            versionId = s.Value.VersionId,
                            owningHomeAccountId = s.Value.OwningHomeAccountId,
                            localPath = s.Value.LocalPath,
                            syncState = s.Value.SyncState.ToString(),
                        },
                        Result<ResolvedFile, ResolutionFailureReason>.Failure f => new
                        {
                            kind = "failure",
                            reason = f.Reason.ToString(),
                            message = f.Message,
                            originalInput = f.OriginalInput,
                            causeType = f.Cause?.GetType().FullName,
                            causeMessage = f.Cause?.Message,
                        },
                        Result<ResolvedFile, ResolutionFailureReason>.CancelledResult => new { kind = "cancelled" },
                        _ => new { kind = "unknown" },
                    };

                    // Newtonsoft writes null members by default, so a missing WebUrl or Cause
                    // appears as null in the output.
                    Console.Out.WriteLine(JsonConvert.SerializeObject(payload));
                    exitCode = 0;
                }
                catch (Exception ex)
                {
                    // Thrown exceptions go to stderr as JSON with exit code 2, so stdout carries
                    // either the result JSON or nothing.
                    Console.Error.WriteLine(JsonConvert.SerializeObject(new
                    {
                        kind = "exception",
                        type = ex.GetType().FullName,
                        message = ex.Message,
                    }));
                    exitCode = 2;
                }
                finally
                {
                    if (isSingleInstance)
                    {
                        AppSynchronization.ReleaseSingleInstanceMutex();
                    }
                }

                Environment.Exit(exitCode);
            }
        }
    }
}
