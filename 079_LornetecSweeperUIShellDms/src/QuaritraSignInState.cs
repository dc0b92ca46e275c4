/*
 * Tracks which tenant origin keys are signed in and persists them as a JSON string array in a file
 * under a profile directory. All reads and writes share one lock. The set is cached and reloaded
 * from disk whenever the resolved file path changes. A mutation saves only when its change
 * function reports a change, and Changed fires after the lock is released. With no directory, the
 * set lives only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.Quaritra;
using log4net;
using Newtonsoft.Json;
using File = System.IO.File;
using Path = System.IO.Path;

namespace Lornetec.Sweeper.UI.Shell.Dms;

internal sealed class QuaritraSignInState
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(QuaritraSignInState));

	internal const string FileName = "lornetec-quaritra-signed-in.json";

	/// <summary>
	/// This delegate is called on every load, so a different profile directory selects a different
	/// file.
	/// </summary>
	private readonly Func<string?> _directory;
	private readonly object _gate = new();
	private HashSet<string>? _signedIn;
	private string? _cachedFile;

	public QuaritraSignInState(Func<string?> profileDirectory)
	{
		_directory = profileDirectory;
	}

	public event Action? Changed;

	public bool IsSignedIn(string? tenantUrl)
	{
		var key = QuaritraTenants.OriginKey(tenantUrl);
		if (key == null)
		{
			return false;
		}
		lock (_gate)
		{
			return LoadLocked().Contains(key);
		}
	}

	public void MarkSignedIn(string? tenantUrl)
	{
		var key = QuaritraTenants.OriginKey(tenantUrl);
		if (key != null)
		{
			// HashSet.Add returns false for a key already present, so marking it again neither
			// writes nor raises Changed.
			Mutate(signedIn => signedIn.Add(key));
		}
	}

	public void MarkSignedOut(string? tenantUrl)
	{
		var key = QuaritraTenants.OriginKey(tenantUrl);
		if (key != null)
		{
			Mutate(signedIn => signedIn.Remove(key));
		}
	}

	public void MarkAllSignedOut() => Mutate(signedIn =>
	{
		if (signedIn.Count == 0)
		{
			return false;
		}
		signedIn.Clear();
		return true;
	});

	private void Mutate(Func<HashSet<string>, bool> change)
	{
		lock (_gate)
		{
			var signedIn = LoadLocked();
			if (!change(signedIn))
			{
				return;
			}
			// LoadLocked has just set _cachedFile, so the save goes to the same file that was
			// read.
			SaveLocked(_cachedFile, signedIn);
		}
		Changed?.Invoke();
	}

	// The cache is keyed by file.
	private HashSet<string> LoadLocked()
	{
		var directory = _directory();
		var file = string.IsNullOrEmpty(directory) ? null : Path.Combine(directory, FileName);
		// When no directory is available, both sides are null and the in-memory set is reused.
		if (_signedIn != null && string.Equals(file, _cachedFile, StringComparison.OrdinalIgnoreCase))
		{
			return _signedIn;
		}
		_cachedFile = file;
		return _signedIn = LoadFromDiskLocked(file);
	}

	private static HashSet<string> LoadFromDiskLocked(string? file)
	{
		var signedIn = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		if (file == null)
		{
			return signedIn;
		}
		try
		{
			if (!File.Exists(file))
			{
				return signedIn;
			}
			var keys = JsonConvert.DeserializeObject<string[]>(File.ReadAllText(file)) ?? Array.Empty<string>();
			// Stored entries are normalized again, and any that yield no key are dropped.
			foreach (var key in keys.Select(QuaritraTenants.OriginKey))
			{
				if (key != null)
				{
					signedIn.Add(key);
				}
			}
		}
		catch (Exception exception) when (exception is System.IO.IOException or UnauthorizedAccessException or JsonException)
		{
			Log.Warn("The Renvobex 365 sign-in record is unreadable; every tenant reads as signed out.", exception);
			signedIn.Clear();
		}
		return signedIn;
	}

	private static void SaveLocked(string? file, IEnumerable<string> signedIn)
	{
		if (file == null)
		{
			return;
		}
		try
		{
			// Writing to a sibling .tmp file and then moving it over the target leaves the
			// previous file intact if the write fails.
			var temp = file + ".tmp";
			// Ordinal sorting makes the same set always produce the same file content.
			File.WriteAllText(temp, JsonConvert.SerializeObject(signedIn.OrderBy(key => key, StringComparer.Ordinal)));
			File.Move(temp, file, overwrite: true);
		}
		catch (Exception exception) when (exception is System.IO.IOException or UnauthorizedAccessException)
		{
			Log.Warn(
				"Could not save the Renvobex 365 sign-in record; it lasts until Lornetec Clean closes.",
				exception);
		}
	}
}
