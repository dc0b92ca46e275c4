using System.Diagnostics;
using System.Runtime.InteropServices;
using log4net;

namespace Lornetec.Setup.ShellExtension;

/// <summary>
/// Owns the shell extension (<c>ShellExt</c>) status lifecycle: installing or
/// removing the sparse packages, activation-probing the COM surface, and
/// mutually exclusive fallback to the classic context menu on Win11.
///
/// Push-status pattern: state changes are forwarded to the caller through
/// <see cref="ShellExtensionOrchestratorOptions.PushStatus"/>, keyed by
/// <see cref="ShellExtStatusKey"/>; the orchestrator keeps no reference to the
/// window and does not bind.
/// </summary>
public sealed class ShellExtensionOrchestrator
{
	public const string ShellExtStatusKey = "windows.shellExtStatus";
	public const string ClassicMenuStatusKey = "windows.classicMenuStatus";

	private readonly ShellExtensionOrchestratorOptions _options;
	private readonly ILog _log;

	public ShellExtensionOrchestrator(ShellExtensionOrchestratorOptions options)
	{
		_options = options ?? throw new ArgumentNullException(nameof(options));
		_log = options.Log;

		// The empty check matters because All() over an empty list returns true, so the activation
		// probe would pass without testing anything and the classic menu would be dropped.
		if (options.RequiredClsids.Count == 0)
		{
			throw new ArgumentException("At least one required CLSID is required", nameof(options));
		}
	}

	/// <summary>
	/// Installs the Win11 shell extension (sparse packages registered for the
	/// current user) and, on success, removes the classic context menu.
	///
	/// Order: install verbs first → COM activation probe → remove classic menu.
	/// Only after the activation probe passes do we drop classic.
	/// If probe fails, leave classic installed and record the failure so users
	/// never end up with zero context menu entries.
	/// </summary>
	public void InstallWin11()
	{
		try
		{
			if (!TryResolvePayload(out var script, out var payloadDir, out var externalLocation))
			{
				PushStatus("unsupported");
				return;
			}

			PushStatus("working");

			// LaunchScript returns "installed", "failed" or "cancelled", and only the exact
			// success string goes on to the activation probe.
			var status = LaunchScript(script, payloadDir, externalLocation, uninstall: false, success: "installed");

			// Win11 mutual exclusion: only drop classic once the verbs are
			// installed AND the COM class is activatable. If activation fails,
			// keep classic so the user always has a context menu path.
			if (status == "installed" && !IsRequiredComInstalled())
			{
				_log.Error($"Win11 verb registered but COM activation failed; keeping classic menu. See transcript: {_options.TranscriptPath}");
				status = "failed";
			}

			if (status == "installed")
			{
				// TryRemoveClassicMenu swallows its own exceptions, so a failed classic removal
				// still reports "installed".
				TryRemoveClassicMenu();
			}

			PushStatus(status);
		}
		catch (Exception ex)
		{
			_log.Error("Shell extension install failed", ex);
			PushStatus("failed");
		}
	}

	public void UninstallWin11()
	{
		try
		{
			if (!TryResolvePayload(out var script, out var payloadDir, out var externalLocation))
			{
				PushStatus("unsupported");
				return;
			}

			PushStatus("working");

			PushStatus(LaunchScript(script, payloadDir, externalLocation, uninstall: true, success: "removed"));
		}
		catch (Exception ex)
		{
			_log.Error("Shell extension uninstall failed", ex);
			PushStatus("failed");
		}
	}

	/// <summary>
	/// This is the silent variant. It pushes no status and only logs a warning. It uses the full
	/// payload check, so it does nothing unless the packages are still present.
	/// </summary>
	public void RemoveShellExtCore()
	{
		try
		{
			if (!TryResolvePayload(out var script, out var payloadDir, out var externalLocation))
			{
				return;
			}

			LaunchScript(script, payloadDir, externalLocation, uninstall: true, success: "removed");
		}
		catch (Exception ex)
		{
			_log.Warn("Failed to remove Win11 shell extension during classic install", ex);
		}
	}

	private void TryRemoveClassicMenu()
	{
		try
		{
			// When the classic menu is machine-managed, both menus stay installed side by side.
			if (_options.IsDefaultMachineManaged())
			{
				_log.Info("Classic context menu is machine-managed; skipping removal during Win11 install");
				return;
			}

			if (_options.RemoveClassicMenu())
			{
				// The user-removed flag is recorded only when the removal reports success.
				_options.SetUserRemovedDefault(true);
			}
		}
		catch (Exception ex)
		{
			_log.Warn("Failed to remove classic context menu during Win11 install", ex);
		}
	}

	private bool IsRequiredComInstalled()
	{
		// Match by COM activation, not verb-key presence. A stale registry verb
		// left behind by a failed uninstall would pass a key check while the
		// package manifest doesn't declare the class — the canonical silent
		// failure this gate exists to catch.
		return _options.RequiredClsids.All(clsid =>
		{
			object? instance = null;
			try
			{
				var type = Type.GetTypeFromCLSID(clsid);
				if (type == null)
				{
					return false;
				}
				// A throwing activation counts as false for that CLSID. All() stops at the first
				// false, so later CLSIDs are not probed.
				instance = Activator.CreateInstance(type);
				return instance != null;
			}
			catch (Exception ex)
			{
				_log.Warn($"COM activation probe failed for {clsid}", ex);
				return false;
			}
			finally
			{
				// Balance the AddRef the activation took.
				if (instance != null)
				{
					Marshal.ReleaseComObject(instance);
				}
			}
		});
	}

	private bool TryResolvePayload(out string script, out string payloadDir, out string externalLocation)
	{
		if (ShellExtensionPayload.TryResolve(out script, out payloadDir, out externalLocation))
		{
			return true;
		}

		_log.Warn(
			$"Shell extension payload missing — script:{ShellExtensionPayload.HasScript(script)} msix:{ShellExtensionPayload.HasPackages(payloadDir)}");
		return false;
	}

	private string LaunchScript(
		string script,
		string payloadDir,
		string externalLocation,
		bool uninstall,
		string success)
	{
		// Verb "runas" only takes effect with UseShellExecute = true. That is also why the output
		// cannot be redirected, and diagnostics go to the transcript.
		var startInfo = new ProcessStartInfo()
		{
			FileName = "powershell.exe",
			Arguments = ShellExtensionPayload.BuildScriptArguments(script, payloadDir, externalLocation, uninstall, false),
			UseShellExecute = true,
			Verb = "runas",
			WindowStyle = ProcessWindowStyle.Hidden,
		};

		try
		{
			using var process = Process.Start(startInfo);
			if (process == null)
			{
				_log.Error("Shell extension script: Process.Start returned null");
				return "failed";
			}

			// There is no timeout, so the caller blocks until the elevated script exits.
			process.WaitForExit();
			if (process.ExitCode != 0)
			{
				_log.Error($"Shell extension script exited with code {process.ExitCode}. See transcript: {_options.TranscriptPath}");
				return "failed";
			}

			return success;
		}
		catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223) // ERROR_CANCELLED
		{
			_log.Info("Shell extension script: UAC consent cancelled by user.");
			return "cancelled";
		}
	}

	private void PushStatus(string status)
	{
		_options.PushStatus(ShellExtStatusKey, status);
	}
}

public sealed class ShellExtensionOrchestratorOptions
{
	/// <summary>
	/// CLSIDs the package manifests must export. The orchestrator will not
	/// remove the classic menu until activation succeeds for each.
	/// </summary>
	public required IReadOnlyList<Guid> RequiredClsids { get; init; }
	public required string TranscriptPath { get; init; }
	public required ILog Log { get; init; }
	/// <summary>Pushes a status key/value to the host window's status store.</summary>
	public required Action<string, string> PushStatus { get; init; }
	/// <summary>Removes the classic menu; returns true on success.</summary>
	public required Func<bool> RemoveClassicMenu { get; init; }
	/// <summary>True when the classic menu is machine-managed.</summary>
	public required Func<bool> IsDefaultMachineManaged { get; init; }
	public required Action<bool> SetUserRemovedDefault { get; init; }
}
