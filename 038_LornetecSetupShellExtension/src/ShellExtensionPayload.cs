namespace Lornetec.Setup.ShellExtension;

/// <summary>
/// Resolves the sparse-package payload that ships next to the app executable,
/// in a <c>ShellExtensions\</c> subfolder.
/// </summary>
public static class ShellExtensionPayload
{
	public const string ScriptFileName = "install-shellext.ps1";

	public static bool TryResolve(out string script, out string payloadDir, out string externalLocation)
	{
		// The && short-circuits, so packages are checked only when the script exists. All out
		// values are assigned either way.
		return TryResolveScript(out script, out payloadDir, out externalLocation) && HasPackages(payloadDir);
	}

	/// <summary>
	/// Script-only resolution, for uninstall paths: the packages may already be
	/// deregistered or deleted by the time we try to undo them, so we only need
	/// the script to *ask*.
	/// </summary>
	public static bool TryResolveScript(out string script, out string payloadDir, out string externalLocation)
	{
		// A trailing separator would sit just before the closing quote in the argument string and
		// escape it. For example, C:\App\ becomes C:\App.
		externalLocation = AppContext.BaseDirectory.TrimEnd('\\', '/');
		payloadDir = Path.Combine(AppContext.BaseDirectory, "ShellExtensions");
		script = Path.Combine(payloadDir, ScriptFileName);
		return HasScript(script);
	}

	public static bool HasScript(string script) => File.Exists(script);

	/// <summary>
	/// Both checks run on every resolve. An existing folder with no *.msix file is treated as
	/// missing.
	/// </summary>
	public static bool HasPackages(string payloadDir)
	{
		// A payload dir that exists but carries no package must not count.
		return Directory.Exists(payloadDir) && Directory.EnumerateFiles(payloadDir, "*.msix").Any();
	}

	public static string BuildScriptArguments(
		string script,
		string payloadDir,
		string externalLocation,
		bool uninstall,
		bool noShellRefresh)
	{
		// The script, MSIX and external-location paths are each wrapped in double quotes so spaces
		// in install paths survive.
		return $"-NoProfile -ExecutionPolicy Bypass -File \"{script}\" " +
		       $"-MsixPath \"{payloadDir}\" -ExternalLocation \"{externalLocation}\"" +
		       (uninstall ? " -Uninstall" : string.Empty) +
		       (noShellRefresh ? " -NoShellRefresh" : string.Empty);
	}
}
