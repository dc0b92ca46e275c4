/*
 * Opens a single exported file with whatever program the Windows shell associates with its type,
 * then tries in the background to bring the new window to the front. Export starts the shell
 * launch synchronously and fires off an activation task whose outcome is only logged. It reports
 * success right away.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Utilities.NetFramework.WindowActivation;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Exporters
{
    public class OpenOutputExporter : IOutputExporter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OpenOutputExporter));

        public string Label => Shared.Open;

        public string RibbonLabel => Label;

        public ExporterId Id => ExporterId.External;

        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public IList<string> SupportedExtensions => new List<string>
        {
            "pdf",
            "docx",
            "xlsx",
            "pptx",
            "csv"
        };

        public ExporterResult Export(ExportTarget[] files, ExporterOptions options = null)
        {
            // Only one target is accepted, matching SupportsMultiple being false; an empty or
            // longer array fails the assertion.
            Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);
            var target = files[0];

            // The shell receives the path built by ExporterUtils from the source and export name,
            // not the raw source path.
            var path = ExporterUtils.EnsureSafePathForOfficeApp(target.Source, target.ExportName);

            // UseShellExecute lets the shell choose the handler by file type instead of running
            // the path as an executable.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = (string)path,
                    UseShellExecute = true
                }
            );

            // Asynchronously try to bring window to foreground using retry pattern
            _ = Task.Run(
                async () =>
                {
                    // Exceptions are caught inside the task because nothing awaits it, so an
                    // escaping one would go unobserved.
                    try
                    {
                        var result = await WindowActivationHelper.TryActivateNewlyOpenedWindowAsync(500, 5000);

                        if (result)
                        {
                            Log.Info($"Successfully brought window to foreground for: {target.Source}");
                        }
                        else
                        {
                            Log.Info(
                                $"Could not bring window to foreground for: {target.Source} - window was flashed to notify user. " +
                                "This is expected when another application (e.g., Outlook) is in the foreground. " +
                                "Please check your taskbar for the flashing window.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error($"Exception while bringing window to front: {ex.Message}", ex);
                    }
                });

            // Success is returned once the process starts, before window activation finishes or
            // fails.
            return new ExporterResult(true, Messages.Exporter_Open_Success);
        }

        public bool SupportsMultiple => false;

        public bool IsIntegrationExporter => false;

        public string ActionLabel => Label;

        public int FilePathMaxCharacterLimit => 255;
    }
}
