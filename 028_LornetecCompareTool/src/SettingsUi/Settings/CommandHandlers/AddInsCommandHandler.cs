/*
 * Connects settings-page commands for add-in help and troubleshooting to desktop actions. Help
 * commands open a knowledge-base article through the container's KnowledgeBaseService. When that
 * service cannot be resolved, the two add-in help commands open a fixed help page in the default
 * browser, while the knowledge-base command only logs. Troubleshooting commands that show windows
 * or run view-model commands are queued onto the WPF dispatcher and catch their own errors,
 * because the queued work runs after the transport callback has returned. Log export and cache
 * clearing go through OnSafeCommand, so the base class logs their exceptions instead of letting
 * them reach the transport.
 */
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.SettingsUi.TroubleshootingSettings;
using log4net;
using Lornetec.Ioc;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

/// <summary>
/// Holds no state beyond what the base class keeps; all behaviour is attached in Register.
/// </summary>
public class AddInsCommandHandler : CommandHandlerBase
{
    public AddInsCommandHandler(
        WebFrame.Abstractions.Transport.TransportHost transport,
        WebFrame.Abstractions.Settings.SettingsBinder binder,
        ILog log) : base(transport, binder, log)
    {
    }

    public override void Register()
    {
        // Registered directly on Transport rather than through OnSafeCommand, so an exception from
        // the article opener or from Process.Start is not caught in this handler.
        Transport.OnCommand("addins.openOutlookHelp", _ =>
        {
            Log.Info("Opening Outlook add-in help");
            var kb = ResolveService<KnowledgeBaseService>();
            if (kb != null)
            {
                kb.HandleOpenKnowledgeBaseArticle(HelpArticleKey.LornetecOutlookAddInArticle);
            }
            else
            {
                Log.Warn("KnowledgeBaseService unavailable; falling back to KB root URL");
                // UseShellExecute = true makes the operating system open the URL in the default
                // browser; with it false, Process.Start would try to run the URL as an executable
                // and fail.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://help.vendor.example/hc/en-us/articles/outlook-add-in",
                    UseShellExecute = true
                });
            }
        });

        Transport.OnCommand("addins.openRedlineInEmailHelp", _ =>
        {
            Log.Info("Opening Redline in Email help");
            var kb = ResolveService<KnowledgeBaseService>();
            if (kb != null)
            {
                kb.HandleOpenKnowledgeBaseArticle(HelpArticleKey.RedlineInOutlookArticle);
            }
            else
            {
                Log.Warn("KnowledgeBaseService unavailable; falling back to KB root URL");
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://help.vendor.example/hc/en-us/articles/redline-in-email",
                    UseShellExecute = true
                });
            }
        });

        // Unlike the two add-in help commands, this one has no browser fallback: a missing service
        // is only logged.
        Transport.OnCommand("troubleshooting.openKnowledgeBase", _ =>
        {
            Log.Info("Open knowledge base requested");
            var kb = ResolveService<KnowledgeBaseService>();
            if (kb != null)
            {
                kb.HandleOpenKnowledgeBaseArticle(HelpArticleKey.LornetecAcademy);
            }
            else
            {
                Log.Warn("KnowledgeBaseService unavailable");
            }
        });

        OnSafeCommand("troubleshooting.exportLogs", _ =>
        {
            Log.Info("Export logs requested");
            // LogsExporter is resolved on each call; if it cannot be resolved, the ?. call skips
            // the export without raising an error.
            var exporter = ResolveService<LogsExporter>();
            exporter?.SaveLogsLocally();
        });

        Transport.OnCommand("troubleshooting.emailLogs", _ =>
        {
            Log.Info("Email logs requested");
            var app = System.Windows.Application.Current;
            // If there is no current WPF Application, the ?. skips the whole action silently.
            // BeginInvoke queues the work on the UI thread and returns at once, so the try/catch
            // inside the lambda is the only place a failure in the exporter gets logged.
            app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var exporter = ResolveService<LogsExporter>();
                    exporter?.EmailLogs();
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to email logs", ex);
                }
            }));
        });

        Transport.OnCommand("troubleshooting.systemCheck", _ =>
        {
            Log.Info("System check requested");
            var app = System.Windows.Application.Current;
            app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var dialog = ResolveService<CompareTool.SystemVerificationControl.SystemVerificationControlDialog>();
                    // The dialog is resolved afresh from the container on each request and is
                    // shown with a null argument.
                    dialog?.Show(null);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to open system check", ex);
                }
            }));
        });

        Transport.OnCommand("troubleshooting.createSafeFile", _ =>
        {
            Log.Info("Create safe file requested");
            var app = System.Windows.Application.Current;
            app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var viewModel = ResolveService<TroubleshootingSettingsViewModel>();
                    // Either the view model or its command may be null, and each case is a silent
                    // no-op; Execute is called with a null parameter.
                    viewModel?.FileObfuscationCmd?.Execute(null);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to create safe file", ex);
                }
            }));
        });

        Transport.OnCommand("troubleshooting.verifyCertificates", _ =>
        {
            Log.Info("Verify certificates requested");
            var app = System.Windows.Application.Current;
            app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var dialog = ResolveService<CompareTool.SystemVerificationControl.SystemVerificationControlDialog>();
                    dialog?.Show(null);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to verify certificates", ex);
                }
            }));
        });

        OnSafeCommand("troubleshooting.clearAddInCache", _ =>
        {
            Log.Info("Clear add-in cache requested");
            // Two fixed folder paths under the user's local application data are cleared; a folder
            // that does not exist is skipped by the Directory.Exists check.
            var addinCacheDirs = new[]
            {
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ElraVan",
                    "AddInCache"),
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Microsoft", "Office", "16.0", "Wef")
            };

            foreach (var dir in addinCacheDirs)
            {
                if (Directory.Exists(dir))
                {
                    // GetFiles without a search option lists only the files directly inside each
                    // folder, so subfolders and their contents are left in place.
                    foreach (var file in Directory.GetFiles(dir))
                    {
                        // Each failed delete, such as a locked file, is ignored so the remaining
                        // files are still tried; the command reports no count or error back.
                        try { File.Delete(file); } catch { }
                    }
                }
            }
        });
    }
}
