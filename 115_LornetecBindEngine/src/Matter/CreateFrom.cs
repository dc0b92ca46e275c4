using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Matter;

/// <summary>
/// New Matter from a source's plain form. It carries the chosen bundle, the
/// library documents and versions that bundle uses, their sources, the live
/// redaction marks and the applied operations. It has no name, no reference
/// and no records.
/// </summary>
internal static class CreateFrom
{
	/// <summary>
	/// The source read back to plain form. The bundle with the given id, or
	/// else the last one, is copied. The library keeps only the documents in
	/// its tree and the versions those entries or the adopted version name.
	/// Terms and unlocked versions carry the creating actor and instant.
	/// </summary>
	public static Lornetec.Bind.Types.Matter Matter(
		Lornetec.Bind.Types.Matter source,
		string id,
		string bundleId,
		string actor,
		string at)
	{
		// Every operation id must be unique, or ToDictionary throws. States are worked out over
		// the whole operation list, before anything is filtered out.
		var states = source.Operations.ToDictionary(o => o.Id, o => OperationStates.Of(o, source.Operations), StringComparer.Ordinal);
		var root = JsonSerializer.SerializeToNode(source, BindJson.Options)!.AsObject();
		var bundles = MatterJson.Objects(root, "bundles").ToList();
		var token =
			bundles.FirstOrDefault(b => MatterJson.Str(b, "id") == bundleId) ?? bundles.LastOrDefault();
		var treeEntries = token == null
			? []
			: Tree.EntriesOf(token["root"]!.AsObject()).ToList();

		var library = new JsonArray();
		foreach (var doc in MatterJson.Objects(root, "library"))
		{
			var forks = treeEntries
				.Where(e => MatterJson.Str(e, "documentId") == MatterJson.Str(doc, "id"))
				.ToList();
			// A document that no tree entry points at is left out of the new Matter.
			if (forks.Count == 0) continue;

			// The wanted versions are the entries' source versions plus the adopted one. A missing
			// adoptedVersion counts as 0. For example, entries at 2 and 3 with adopted 5 keep {2,
			// 3, 5}.
			var versions = forks
				.Select(e => MatterJson.Int(e, "sourceVersion"))
				.OfType<int>()
				.Append(MatterJson.Int(doc, "adoptedVersion").GetValueOrDefault())
				.ToHashSet();

			var kept = MatterJson.Objects(doc, "versions")
				.Where(v => versions.Contains(MatterJson.Int(v, "version").GetValueOrDefault()))
				.Select(v =>
				{
					var unlocked = v.DeepClone().AsObject();
					if (unlocked["unlocked"] is JsonObject u)
					{
						u["by"] = actor;
						u["at"] = at;
					}

					// Only versions that carry an unlocked object are restamped. Other versions
					// are copied unchanged.
					return (JsonNode)unlocked;
				}).ToArray();

			var trimmed = doc.DeepClone().AsObject();
			trimmed["versions"] = new JsonArray(kept);
			library.Add(trimmed);
		}

		var kept_documents = library
			.OfType<JsonObject>()
			.Select(o => MatterJson.Str(o, "id"))
			.ToHashSet(StringComparer.Ordinal);

		// Keys have the form "documentId@version", such as "d1@3". A missing version leaves the
		// text after "@" empty, so it matches no real version.
		var kept_versions = library
			.OfType<JsonObject>()
			.SelectMany(d => MatterJson.Objects(d, "versions")
				.Select(v => $"{MatterJson.Str(d, "id")}@{MatterJson.Int(v, "version")}"))
			.ToHashSet(StringComparer.Ordinal);

		var source_ids = library
			.OfType<JsonObject>()
			.Select(d => MatterJson.Str(d, "sourceId"))
			.ToHashSet(StringComparer.Ordinal);

		// Both applied and undone redactions keep their mark, so an undone redaction can still be
		// redone in the new Matter.
		var mark_ids = MatterJson
			.Objects(root, "operations")
			.Where(o => OperationRegistry.RedactionKinds.Contains(MatterJson.Str(o, "kind"))
			            && MatterJson.Str(o, "markId") != null
			            && RedactionOpOf(o))
			.Select(o => MatterJson.Str(o, "markId"))
			.ToHashSet(StringComparer.Ordinal);

		// A mark also needs its own document version to have been kept.
		var marks = MatterJson
			.Objects(root, "marks")
			.Where(m => mark_ids.Contains(MatterJson.Str(m, "id"))
			            && kept_versions.Contains($"{MatterJson.Str(m, "documentId")}@{MatterJson.Int(m, "sourceVersion")}"))
			.ToList();

		var referenced_marks = marks
			.Select(m => MatterJson.Str(m, "id"))
			.ToHashSet(StringComparer.Ordinal);

		bool RedactionOpOf(JsonObject op)
		{
			var state = states[MatterJson.Str(op, "id")];
			return state == OperationState.Undone || state == OperationState.Applied;
		}

		bool DocumentScopedOpOf(JsonObject op)
		{
			if (kept_documents.Contains(MatterJson.Str(op, "documentId")))
			{
				var sourceVersion = MatterJson.Int(op, "sourceVersion");
				// An operation with no sourceVersion applies to the whole document, so the
				// document alone is enough.
				return sourceVersion == null
					? true
					: kept_versions.Contains(
						$"{MatterJson.Str(op, "documentId")}@{sourceVersion.Value}");
			}

			return false;
		}

		var operations = MatterJson
			.Objects(root, "operations")
			.Where(o =>
			{
				var kind = MatterJson.Str(o, "kind");
				if (OperationRegistry.RedactionKinds.Contains(kind))
					return referenced_marks.Contains(MatterJson.Str(o, "markId") ?? "")
					       && RedactionOpOf(o);
				else if (states[MatterJson.Str(o, "id")] != OperationState.Applied) return false;
				else if (RedaktOpsIds.Contains(kind))
				return referenced_marks.Contains(MatterJson.Str(o["payload"], "markId") ?? "");
				else return DefineKinds.Contains(kind)
				            && DocumentScopedOpOf(o)
				            && ((kind != "link" || kept_documents.Contains(MatterJson.Str(o["payload"], "targetDocumentId"))));
			})
			.Select(o => AlignPathOf(o, actor, at, kept_versions))
			.ToList();

		// Sources of kind dmsWorkspace are not carried, even when a kept document uses them.
		var sources = MatterJson
			.Objects(root, "sources")
			.Where(s => source_ids.Contains(MatterJson.Str(s, "id"))
			            && MatterJson.Str(s, "kind") != "dmsWorkspace")
			.Select(s => (JsonNode)s.DeepClone())
			.ToArray();

		var bundleNodes = new JsonArray();

		if (token != null)
		{
			var details = DuplicateBundle.Copy(
				token,
				MatterJson.Str(token, "id"),
				MatterJson.Str(token, "name"),
				MatterJson.Str(token, "audienceId"),
				MatterJson.Str(token, "rulePackId"));
			// The series is rebuilt from the source Matter's starts, using the bundle's rule pack.
			if (details["details"] is JsonObject d)
				d["series"] = Operations.Kinds.DuplicateBundle.CopyStarts(
					root, MatterJson.PackOf(root, token), token);
			bundleNodes.Add(details);
		}

		var matter = new JsonObject
		{
			["id"] = id,
			["name"] = "",
			["reference"] = "",
			["case"] = root["case"]?.DeepClone(),
			["sources"] = new JsonArray(sources),
			["library"] = library,
			["bundles"] = bundleNodes,
			["rulePacks"] = new JsonArray(
				MatterJson.Objects(root, "rulePacks")
					.Where(p => (p["customisedFrom"] == null || MatterJson.Str(p, "id") == (token == null ? null : MatterJson.Str(token, "rulePackId"))))
					.Select(p => (JsonNode)p.DeepClone()).ToArray()),
			["assignedIdentifiers"] = new JsonArray(),
			["audienceList"] = root["audienceList"]?.DeepClone(),
			["customAudiences"] = root["customAudiences"]?.DeepClone(),
			["redactionSets"] = root["redactionSets"]?.DeepClone(),
			["defaultRedactionSetId"] = root["defaultRedactionSetId"]?.DeepClone(),
			["terms"] = new JsonArray(MatterJson
				.Objects(root, "terms")
				.Select(t =>
				{
					var c = t.DeepClone().AsObject();
					c["addedBy"] = actor;
					c["addedAt"] = at;
					return (JsonNode)c;
				})
				.ToArray()),
			["marks"] = new JsonArray(marks.Select(m => (JsonNode)m.DeepClone()).ToArray()),
			["operations"] = new JsonArray(operations.ToArray()),
			["records"] = new JsonArray()
		};

		return JsonSerializer.Deserialize<Lornetec.Bind.Types.Matter>(matter, BindJson.Options)!;
	}

	static readonly HashSet<string> RedaktOpsIds =
		["setReason", "setRedactionSet", "setMarkRects"];

	static readonly HashSet<string> DefineKinds =
		["rotate", "link", "redactPageAsImage"];

	static readonly string[] ProvenanceKeys =
		["transition", "txId", "txKind", "amended", "carried"];

	// Keys dropped from each carried operation.
	static readonly string[] HistoryMachinery =
		["groupId", "reach", "batchId", "note"];

	/// <summary>
	/// An operation as carried into the new Matter: without the dropped keys,
	/// and with each history frame rebuilt under the creating actor and instant.
	/// </summary>
	static JsonNode
		AlignPathOf(JsonObject op, string actor, string stamp, HashSet<string> kept)
	{
		var aligned = op.DeepClone().AsObject();
		foreach (var k in HistoryMachinery)
			aligned.Remove(k);

		aligned["history"] = new JsonArray(MatterJson
			.Objects(op, "history")
			.Select(h => FrameOf(op, h, actor, stamp, kept))
			.ToArray());

		return aligned;
	}

	/// <summary>
	/// A history frame restamped with the actor and instant. Its provenance
	/// keys are copied; carried is kept only while the version it came from
	/// is still in the library.
	/// </summary>
	static JsonNode
		FrameOf(JsonObject op, JsonObject h, string actor, string stamp, HashSet<string> kept)
	{
		// The frame starts from scratch, so any key outside ProvenanceKeys is dropped.
		var frame = new JsonObject { ["actor"] = actor, ["at"] = stamp };

		foreach (var k in ProvenanceKeys)
		{
			var v = h[k];
			if (v == null) continue;

			if (k == "carried")
			{
				// The key is built from the operation's documentId, so carried survives only when
				// that document's source version was kept.
				if (!kept.Contains($"{MatterJson.Str(op, "documentId")}@{MatterJson.Int(v, "fromVersion")}"))
					continue;
			}

			frame[k] = v.DeepClone();
		}

		return frame;
	}
}
