namespace Lornetec.Settings.Collections;

using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

/// One effective view per load: built-in items, then admin, then own, in
/// file order. A collection that fails to read stays read-only until Reset.
public sealed class CollectionStore
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(CollectionStore));

	private readonly CollectionFormat ownFormat;
	private readonly CollectionFormat adminFormat;
	private readonly StringSetting own, backup;
	private readonly IReadOnlyList<AdminSource> admin;
	private readonly Func<string, IEnumerable<JsonObject>> builtIns;
	private readonly ICollectionEnforcement? enforcement;

	/// Last content read per admin source; an unchanged file yields the
	/// same effective content, so the parse is done once.
	private readonly Dictionary<string, (string Text, CollectionReadResult Result)> adminReadCache =
		new(System.StringComparer.Ordinal);

	/// builtIns yields a list's built-in items; empty by default.
	/// enforcement, when given, is applied to items on Load and strips
	/// submitted items on Save; null leaves items untouched.
	public CollectionStore(CollectionFormat format, StringSetting own, StringSetting backup,
		IReadOnlyList<AdminSource>? admin = null,
		Func<string, IEnumerable<JsonObject>>? builtIns = null,
		ICollectionEnforcement? enforcement = null)
	{
		format.Validate();
		ownFormat = format;
		adminFormat = format.ForAdmin();
		this.own = own;
		this.backup = backup;
		this.admin = admin ?? Array.Empty<AdminSource>();
		this.builtIns = builtIns ?? (_ => Array.Empty<JsonObject>());
		this.enforcement = enforcement;
	}

	/// Read the collection, layering built-in, admin, and own items.
	public CollectionSnapshot Load()
	{
		var read = CollectionContent.Parse(ownFormat, own.Value);
		// Loading goes on, so built-in and admin items still show beside unreadable own content.
		if (read.State != CollectionState.Readable)
		{
			Log.Warn($"Own {own.Key} is read-only until reset ({read.State}): {read.Problem}");
		}

		var skipped = new List<AdminProblem>();
		// Built-ins seed every list, so on an id clash they beat admin items, and an earlier admin
		// source beats a later one.
		var effective = ownFormat.Lists.ToDictionary(
			l => l, l => BuiltInsOf(l));
		foreach (var source in admin)
		{
			LayerAdmin(source, effective, skipped);
		}

		// own items that clash with an effective item by id or by name
		// are set aside instead of shown
		var result = new Dictionary<string, List<CollectionItem>>();
		var setAside = new List<SetAsideItem>();
		foreach (var list in ownFormat.Lists)
		{
			effective[list] = effective[list]
				.Select(it => it with { Item = Enforced(list, it.Item) })
				.ToList();
			// Names match ignoring case and ids match exactly: own "Work" is set aside against an
			// effective "work".
			var taken = effective[list]
				.Select(i => NameOf(i.Item)).OfType<string>().ToHashSet(System.StringComparer.OrdinalIgnoreCase);
			var hidden = effective[list]
				.Select(i => (string?)i.Item["id"]).OfType<string>().ToHashSet(System.StringComparer.Ordinal);
			result[list] = effective[list].ToList();
			foreach (var stored in read.Collection.Items[list])
			{
				if (hidden.Contains((string)stored["id"]!))
				{
					setAside.Add(new SetAsideItem(list, stored, IdTaken: true));
					continue;
				}
				// An item without a string name is set aside only by id.
				var row = NameOf(stored);
				if (row != null && taken.Contains(row))
				{
					setAside.Add(new SetAsideItem(list, stored, IdTaken: false));
					continue;
				}
				result[list].Add(new CollectionItem(ItemOrigin.Own, Enforced(list, stored)));
			}
		}
		// The effective view holds no own items; the result holds both.
		return new CollectionSnapshot(read, effective, result, setAside, skipped);
	}

	/// Write the current user-editable lists/items, leaving built-ins, admin, and error items untouched.
	public CollectionSaveResult Save(CollectionContent own)
	{
		// The stored value is read again here, so content that became unreadable after Load is
		// reported ReadOnly and nothing is written.
		var current = CollectionContent.Parse(ownFormat, this.own.Value);
		if (current.State != CollectionState.Readable)
		{
			return new CollectionSaveResult(CollectionSaveStatus.ReadOnly, current.State);
		}
		// Strip works on copies, so the caller's items are never mutated.
		var stored = ownFormat.Lists.ToDictionary(l => l,
			l => current.Collection.Items[l]
				.GroupBy(i => (string)i["id"]!).ToDictionary(g => g.Key, g => g.First()));
		// Strip gets the stored item with the same id; repeated stored ids give the first, and an
		// item without an id is looked up under "".
		var merged = current.Collection.WithItemsOf(own,
			(list, item) => enforcement == null ? item
				: enforcement.Strip(list, (JsonObject)item.DeepClone(),
					stored[list].GetValueOrDefault((string?)item["id"] ?? "")));
		return Write(this.own, merged.ToEnvelope().ToJsonString());
	}

	/// Drop error-flagged items from the user-editable lists.
	public CollectionSaveResult RemoveErrorItem(string list, string id)
	{
		var current = CollectionContent.Parse(ownFormat, this.own.Value);
		if (current.State != CollectionState.Readable)
		{
			return new CollectionSaveResult(CollectionSaveStatus.ReadOnly, current.State);
		}
		current.Collection.RemoveErrorItems(list, id);
		return Write(this.own, current.Collection.ToEnvelope().ToJsonString());
	}

	/// Restore the collection and move the unreadable file to the backup slot.
	public CollectionSaveResult Reset()
	{
		var unreadable = own.Value;
		if (!string.IsNullOrWhiteSpace(unreadable))
		{
			// The backup is written first; if it fails, the unreadable content stays in place
			// instead of being lost.
			var backupResult = Write(backup, unreadable);
			if (backupResult != null && backupResult.Status != CollectionSaveStatus.Saved)
				return backupResult;
		}
		return Write(own, new CollectionContent(ownFormat).ToEnvelope().ToJsonString());
	}

	private static CollectionSaveResult Write(StringSetting target, string value)
	{
		try
		{
			// Write never throws; a read-only target or a failing setter comes back as Failed.
			if (!target.IsUserEditable) throw new InvalidOperationException($"{target.Key} is read-only");
			target.Value = value;
			return CollectionSaveResult.Saved;
		}
		catch (Exception ex)
		{
			Log.Error($"Failed to save {target.Key}", ex);
			return new CollectionSaveResult(CollectionSaveStatus.Failed, CollectionState.Readable, ex);
		}
	}

	/// The list's built-in items, from the builtIns delegate.
	private List<CollectionItem> BuiltInsOf(string list)
		=> builtIns(list).Select(i => new CollectionItem(ItemOrigin.BuiltIn, i)).ToList();

	/// <summary>
	/// Apply works on a deep copy, so cached admin items and stored items keep their unenforced
	/// values across loads.
	/// </summary>
	private JsonObject Enforced(string list, JsonObject item)
		=> enforcement?.Apply(list, (JsonObject)item.DeepClone()) ?? item;

	/// Read one admin source, with problems collected.
	private void LayerAdmin(AdminSource source, Dictionary<string, List<CollectionItem>> effective,
		List<AdminProblem> problems)
	{
		var text = source.Read();
		CollectionReadResult read;
		// Only the last text per source name is kept, and failed reads are cached too, so their
		// warnings repeat on each load without a new parse.
		if (adminReadCache.TryGetValue(source.Name, out var cached) &&
			string.Equals(cached.Text, text, System.StringComparison.Ordinal))
		{
			read = cached.Result;
		}
		else
		{
			read = CollectionContent.Parse(adminFormat, text);
			adminReadCache[source.Name] = (text, read);
		}
		if (read.State != CollectionState.Readable)
		{
			Log.Warn($"Admin collection {source.Name} ignored ({read.State}): {read.Problem}");
			problems.Add(new AdminProblem(source.Name, read.Problem));
			return;
		}
		// Null Lists means the source applies to every list.
		var lists = source.Lists ?? ownFormat.Lists;
		foreach (var list in lists)
		{
			var taken = effective[list].Select(i => (string?)i.Item["id"]).OfType<string>().ToHashSet(System.StringComparer.Ordinal);
			foreach (var item in read.Collection.Items[list])
			{
				// Add returns false on a repeat, so the first item with an id wins, even a repeat
				// inside the same source.
				if (taken.Add((string)item["id"]!))
				{
					effective[list].Add(new CollectionItem(ItemOrigin.Admin, item));
					continue;
				}
				Log.Warn($"Admin collection {source.Name}: {list} item {item["id"]} skipped: id taken");
				problems.Add(new AdminProblem(source.Name, $"{list} item {item["id"]}: id taken", list));
			}
		}
		// Only error items in lists this source applies to are reported.
		foreach (var error in read.Collection.ErrorItems.Where(e => lists.Contains(e.List)))
		{
			Log.Warn($"Admin collection {source.Name}: {error.List} item {error.Id ?? error.Name} skipped: {error.Error}");
			problems.Add(new AdminProblem(source.Name, $"{error.List} item {error.Id ?? error.Name ?? "?"}: {error.Error}", error.List));
		}
	}

	static string? NameOf(JsonObject item) =>
		(item["name"] as System.Text.Json.Nodes.JsonValue)?.TryGetValue<string>(out var v) == true ? v : null;
}
