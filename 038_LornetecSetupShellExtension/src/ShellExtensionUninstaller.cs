/*
 * Deregisters the sparse packages for the current user by running the payload's PowerShell script
 * with the uninstall and no-shell-refresh switches, unelevated and without a window. Only the
 * script has to be present, not the packages. A missing script, null process, timeout or exception
 * is logged rather than thrown.
 */
using System.Diagnostics;
using log4net;

namespace Lornetec.Setup.ShellExtension;

/// <summary>
/// Removes the Win11 sparse packages for the current user without an elevation
/// prompt.
/// </summary>
public static class ShellExtensionUninstaller
{
	public static void RemoveForCurrentUser(ILog log)
	{
		try
		{
			if (!ShellExtensionPayload.TryResolveScript(out var script, out var payloadDir, out var externalLocation))
			{
				log.Info("Shell extension script not present; no sparse packages to deregister.");
				return;
			}

			var startInfo = new ProcessStartInfo
			{
				FileName = "powershell.exe",
				Arguments = ShellExtensionPayload.BuildScriptArguments(
					script, payloadDir, externalLocation, uninstall: true, noShellRefresh: true),
				UseShellExecute = false,
				CreateNoWindow = true,
			};

			using var process = Process.Start(startInfo);
			if (process == null)
			{
				log.Warn("Shell extension deregistration: Process.Start returned null.");
				return;
			}

			// The wait is 20000 ms, which is 20 seconds; on timeout the script keeps running and
			// its exit code is never read.
			if (!process.WaitForExit(20000))
			{
				log.Warn("Shell extension deregistration timed out; leaving it to finish in the background.");
				return;
			}

			log.Info($"Shell extension deregistration exited with code {process.ExitCode}.");
		}
		catch (Exception ex)
		{
			log.Warn("Failed to deregister the Win11 shell extension during uninstall", ex);
		}
	}
}
