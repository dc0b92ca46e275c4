using System.Text.Json.Nodes;

namespace Lornetec.Settings.Collections;

public sealed record ErrorItem(
	string? List, string? Id, string? Name, string? Error, JsonNode? Raw);

/// Holds the items by list plus the items that failed to load. Extra top-level properties in the file
/// are preserved verbatim, as are all contents of the well-formed items.
public sealed class CollectionContent
{
	private readonly CollectionFormat _format;

	public CollectionContent(CollectionFormat format)
	{
		_format = format;
		Items = format.Lists.ToDictionary(l => l, _ => new List<JsonObject>(), StringComparer.Ordinal);
	}

	public IReadOnlyDictionary<string, List<JsonObject>> Items { get; }

	public IReadOnlyList<ErrorItem> ErrorItems => _errorItems;

	internal void RemoveErrorItems(string list, string id)
		=> _errorItems.RemoveAll(e => e.List == list && e.Id == id);

	private readonly List<ErrorItem> _errorItems = [];

	public JsonObject Extra { get; private init; } = new();

	/// <summary>
	/// Keeps this instance's extras and error items but takes items from own; an extra key present
	/// in both takes own's value.
	/// </summary>
	internal CollectionContent WithItemsOf(CollectionContent own, Func<string, JsonObject, JsonObject> item)
	{
		var result = new CollectionContent(_format) { Extra = (JsonObject)Extra.DeepClone() };
		foreach (var (k, v) in own.Extra)
			result.Extra[k] = v?.DeepClone();
		foreach (var list in _format.Lists)
			result.Items[list].AddRange(own.Items[list].Select(i => item(list, i)));
		result._errorItems.AddRange(_errorItems);
		return result;
	}

	/// <summary>
	/// Failed items are written back raw after the loaded ones, so a save keeps them; "version" and
	/// list names overwrite same-named Extra keys.
	/// </summary>
	public JsonObject ToEnvelope()
	{
		var root = (JsonObject)Extra.DeepClone();
		root["version"] = _format.Version;
		foreach (var list in _format.Lists)
			root[list] = new JsonArray(
					Items[list].Select(i => i.DeepClone())
						.Concat(_errorItems.Where(e => e.List == list).Select(e => (e.Raw?.DeepClone())))
						.ToArray());
		return root;
	}

	/// <summary>
	/// Reads a stored envelope. Blank text is an empty readable collection; text that is not a JSON
	/// object with a readable "version" is Unreadable, and a version above the format's is Newer.
	/// Items that fail to load become error items; other top-level properties go to Extra.
	/// </summary>
	public static CollectionReadResult Parse(CollectionFormat format, string? text)
	{
		if (string.IsNullOrWhiteSpace(text))
			return State(format, CollectionState.Readable, null);

		JsonObject? root;
		try { root = JsonNode.Parse(text) as JsonObject; }
		catch (System.Text.Json.JsonException ex) { return State(format, CollectionState.Unreadable, ex.Message); }
		if (root is null)
			return State(format, CollectionState.Unreadable, "not an object");

		if ((root["version"] as JsonValue)?.TryGetValue<int>(out var version) != true)
			return State(format, CollectionState.Unreadable, "no version");
		if (version > format.Version)
			return State(format, CollectionState.Newer, $"version {version} is newer than {format.Version}");
		if (version < format.OldestReadable)
			return State(format, CollectionState.Unreadable, $"version {version} is older than {format.OldestReadable}");

		var into = new CollectionContent(format);
		foreach (var (name, value) in root)
		{
			if (name == "version")
				continue;
			if (!format.Lists.Contains(name, StringComparer.Ordinal))
			{
				into.Extra[name] = value?.DeepClone();
				continue;
			}
			if (value is not JsonArray items)
				return State(format, CollectionState.Unreadable, $"{name} is not a list");
			foreach (var item in items)
				Load(format, version, name, item, into);
		}
		return new CollectionReadResult(CollectionState.Readable, into, null);
	}

	/// <summary>
	/// Migrations[i] upgrades from version OldestReadable + i: with OldestReadable 2, stored 3 and
	/// Version 5, Migrations[1] then Migrations[2] run. Each gets a copy, so an error item keeps
	/// the raw input.
	/// </summary>
	private static void Load(CollectionFormat format, int storedVersion, string list, JsonNode? raw, CollectionContent into)
	{
		var item = raw as JsonObject;
		var id = Property(item, "id");
		string? error;
		try
		{
			// Apply each migration from the stored version up to the current one.
			for (var v = storedVersion; v < format.Version && item is not null; v++)
				item = format.Migrations[v - format.OldestReadable].MigrateItem(list, (JsonObject)item.DeepClone());
			error = item is null ? "not an object" : Property(item, "id") is null ? "no id" : format.CheckItem(list, item);
		}
		catch (Exception ex) { error = ex.Message; }
		if (error is null)
			into.Items[list].Add((JsonObject)item!.DeepClone());
		else
			into._errorItems.Add(new ErrorItem(list, id, Property(raw as JsonObject, "name"), error, raw?.DeepClone()));
	}

	/// <summary>
	/// Only string values count, so a numeric id is reported as "no id".
	/// </summary>
	private static string? Property(JsonObject? o, string property)
		=> (o?[property] as JsonValue)?.TryGetValue<string>(out var v) == true ? v : null;

	private static CollectionReadResult State(CollectionFormat format, CollectionState s, string? error)
		=> new(s, new CollectionContent(format), error);
}
