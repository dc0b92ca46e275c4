using System.Text.Json;
using System.Text.Json.Nodes;

using log4net;

namespace Lornetec.Settings;

/// Backs the user tier with a single JSON file laid out as <c>{namespace: {key: value}}</c>.
/// Policy values read from the platform backend win over the file; writes always go to the file.
public sealed class JsonFileUserTierBackend : ISettingsBackend
{
	private static readonly ILog _log = LogManager.GetLogger(typeof(JsonFileUserTierBackend));
	private readonly string _filePath;
	private readonly ISettingsBackend _platform;
	private readonly JsonObject _root;
	private readonly object _rootLock = new();
	private bool _rootUnreadable;

	private delegate bool DReadOne<T>(string ns, string key, TierScope scope, out T value, out SettingTier tier);

	internal JsonFileUserTierBackend(string path, ISettingsBackend platform)
	{
		_filePath = path;
		_platform = platform;
		// The file is read only here, so later outside edits are not seen and are overwritten by
		// the next write, which saves the whole tree.
		_root = LoadRoot();
	}

	/// Loads the whole file once; an unreadable file starts empty and is kept aside on the first write.
	private JsonObject LoadRoot()
	{
		if (!File.Exists(_filePath))
			return [];

		try
		{
			// Content that parses to anything but an object also counts as unreadable; only JSON
			// errors are caught, so I/O errors propagate.
			return JsonNode.Parse(File.ReadAllText(_filePath)) as JsonObject
					?? throw new JsonException("not an object");
		}
		catch (JsonException ex)
		{
			_log.Warn($"Settings file {_filePath} won't read; starting with none, kept as .unreadable on the first write", ex);
			_rootUnreadable = true;
			return [];
		}
	}

	// Callers hold _rootLock.
	private JsonNode? Node(string keyNamespace, string key)
		=> (_root[keyNamespace] as JsonObject)?[key];

	public SettingsNamespace Namespace(string keyNamespace) => new(keyNamespace, this);

	/// A policy value from the platform wins; otherwise the user's value comes from this file.
	private bool ReadFor<T>(
		string keyNamespace, string key, TierScope scope, DReadOne<T> fileFallback,
		out T value, out SettingTier tier)
	{
		// A platform value is kept only when it came from a policy tier; a platform user-tier
		// value is dropped, and the result is Default when the file lacks the key.
		if (fileFallback(keyNamespace, key, scope, out value, out tier)
		    && tier.IsPolicy())
			return true;
		lock (_rootLock)
			if (Node(keyNamespace, key) is JsonValue jv && jv.TryGetValue<T>(out var leaf))
			{
				value = leaf;
				tier = SettingTier.User;
				return true;
			}
		value = default!;
		tier = SettingTier.Default;
		return false;
	}

	bool ISettingsBackend.TryReadBool(string ns, string key, TierScope scope, out bool value, out SettingTier tier)
		=> ReadFor(ns, key, scope, _platform.TryReadBool, out value, out tier);
	bool ISettingsBackend.TryReadInt(string ns, string key, TierScope scope, out int value, out SettingTier tier)
		=> ReadFor(ns, key, scope, _platform.TryReadInt, out value, out tier);
	bool ISettingsBackend.TryReadString(string ns, string key, TierScope scope, out string value, out SettingTier tier)
		=> ReadFor(ns, key, scope, _platform.TryReadString, out value, out tier)
		   || (value = string.Empty, false).Item2;

	void ISettingsBackend.WriteBool(string ns, string key, bool value)   => Set(ns, key, JsonValue.Create(value));
	void ISettingsBackend.WriteInt(string ns, string key, int value)     => Set(ns, key, JsonValue.Create(value));
	void ISettingsBackend.WriteString(string ns, string key, string value) => Set(ns, key, JsonValue.Create(value));

	// A key present in the file counts as explicit; otherwise only a policy value from the platform does.
	bool ISettingsBackend.HasExplicitValue(string ns, string key, TierScope scope)
	{
		lock (_rootLock)
			if (Node(ns, key) is not null)
				return true;
		return _platform.HasExplicitValue(ns, key, scope)
		       && (_platform.TryReadString(ns, key, scope, out var _, out var a)        && a.IsPolicy()
		           || _platform.TryReadBool(ns, key, scope, out var _, out var b)       && b.IsPolicy()
		           || _platform.TryReadInt(ns, key, scope, out var _, out var c)        && c.IsPolicy());
	}

	private void Set(string keyNamespace, string key, JsonNode v)
	{
		lock (_rootLock)
		{
			if (_root[keyNamespace] is not JsonObject section)
				_root[keyNamespace] = section = [];   // replaces a non-object leaf
			section[key] = v;
			// The copy runs before the rewrite so the broken bytes survive, and the flag clears
			// only after it succeeds, so a failed copy is retried on the next write.
			if (_rootUnreadable)   // once: park the broken content aside rather than lose it
			{
				File.Copy(_filePath, _filePath + ".unreadable", overwrite: true);
				_rootUnreadable = false;
			}
			// Writing a temporary file and moving it over the target means an interrupted write
			// leaves the previous file in place, not a truncated one.
			var tempFile = _filePath + ".tmp";
			File.WriteAllText(tempFile, _root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
			File.Move(tempFile, _filePath, overwrite: true);
		}
	}
}
