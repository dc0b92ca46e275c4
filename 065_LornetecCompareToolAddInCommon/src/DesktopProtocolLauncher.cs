using System;
using Microsoft.Win32;
using log4net;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Lornetec.Utilities.NetStandard.Ipc;

namespace Lornetec.CompareTool.AddIn.Common
{
    /// <summary>
    /// Tries the registered handler executable in HKCU, then in HKLM, then shell-executes the URI,
    /// and shows a message box only if all three fail.
    /// </summary>
    public static class DesktopProtocolLauncher
    {
        private const string CommandKeyPath = @"Software\Classes\lornetec\shell\open\command";

        private static readonly ILog Log = LogManager.GetLogger(typeof(DesktopProtocolLauncher));

        public static void Launch(Uri message) => Launch(message.ToString());

        public static void Launch(string message)
        {
            // The logged message includes any file paths carried in the URI.
            Log.Info($"Sending ipc message: {message}");

            if (TrySpawnRegisteredHandler(message))
                return;

            try
            {
                // Only return once the shell has started the handler; otherwise fall through so the
                // user sees the message below, as their lornetec:// protocol is not working.
                using var _ = Process.Start(new ProcessStartInfo(message) { UseShellExecute = true });
                return;
            }
            catch (Exception e)
            {
                Log.Error($"Shell execute of {message} failed", e);
            }

            // DefaultDesktopOnly shows the box on the default desktop rather than owned by the
            // Office window.
            MessageBox.Show(
                @"Could not start Lornetec. Please make sure Lornetec is installed, then try again.",
                @"Lornetec",
                MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1,
                MessageBoxOptions.DefaultDesktopOnly);
        }

        // Starts the handler registered for lornetec:// directly, before falling back to letting
        // the OS launch the URL, e.g. because the running process holds an old cached view of the
        // registry (Outlook as a long-running COM server, most notably).
        // HKCU takes precedence over HKLM when both exist, so that check comes first.
        private static bool TrySpawnRegisteredHandler(string message)
        {
            foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
            {
                if (TrySpawnRegisteredHandler(hive, message))
                    return true;
            }

            return false;
        }

        private static bool TrySpawnRegisteredHandler(RegistryHive hive, string message)
        {
            var command = ReadHandlerCommand(hive);

            // A null command or one whose executable cannot be parsed means this hive is skipped,
            // not that launching failed.
            if (!ProtocolHandlerCommand.TryParseExecutablePath(command, out var executablePath))
            {
                // No usable lornetec:// handler here. Not an error; the other hive may still have one.
                Log.Warn($"No usable lornetec:// handler in {hive}, command value: {command ?? "<none>"}");
                return false;
            }

            // The registered command may contain %VAR% references, which are expanded before the
            // existence check.
            var expandedPath = Environment.ExpandEnvironmentVariables(executablePath);

            if (!File.Exists(expandedPath))
            {
                Log.Warn($"lornetec:// handler registered in {hive} does not exist: {expandedPath}");
                return false;
            }

            try
            {
                // The whole URI is quoted as one argument; with UseShellExecute off the executable
                // runs directly without any protocol lookup, from its own folder.
                var startInfo = new ProcessStartInfo(expandedPath, $"\"{message}\"")
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(expandedPath),
                };
                // The process handle is released at once; the launcher never waits for the handler
                // to exit.
                using var _ = Process.Start(startInfo);
            }
            catch (Exception e)
            {
                Log.Warn($"Could not start protocol handler from {hive}: {expandedPath}", e);
                return false;
            }

            Log.Info($"Started protocol handler: {expandedPath}");
            return true;
        }

        private static string ReadHandlerCommand(RegistryHive hive)
        {
            try
            {
                // The 64-bit view gives 32-bit and 64-bit Office the same keys.
                using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                using var commandKey = baseKey.OpenSubKey(CommandKeyPath);
                // Reads the key's default value; a missing key or a non-string value gives null.
                return commandKey?.GetValue(null) as string;
            }
            catch (Exception e)
            {
                Log.Warn($@"Could not read {hive}\{CommandKeyPath}", e);
                return null;
            }
        }
    }
}
