/*
 * Builds the DTO lists for a matter's catalogue views from a ViewMatter: rule packs, redaction
 * sets, audiences, terms, document sources and source-check results. Several views serialize a
 * model to a JsonObject, patch extra fields into it, and read the patched copy back as the DTO
 * through Clone. The Set extensions and CustomisedOrigins feed RulePacks, and SourceChanges keeps
 * only the child operations that BuildChange can map.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Types;
namespace Lornetec.Bind.Engine.Views;

internal static class CatalogViews {
	/// <summary>
	/// Patches a deep copy, so the caller's JsonObject, such as a catalogue entry, is left
	/// unchanged.
	/// </summary>
	static T Clone<T>(JsonObject a, Action<JsonObject> b) {
		var c = (JsonObject)a.DeepClone();
		b(c);
		return JsonSerializer.Deserialize<T>(c, BindJson.Options)!;
	}

	public static IReadOnlyList<RulePackDto> RulePacks(ViewMatter m, (IReadOnlyList<JsonObject> Catalogue, string Default) catalogue, Func<RulePack, RulePackLibraryNoteDto> notes, string lockedDefault) {
		// Bundle packs come first, so DistinctBy on id keeps a bundle's pack over a catalogue
		// entry with the same id. Visibility is copied from the catalogue entry with the same id.
		var c = m.Bundles.Select(b => ((JsonObject)JsonSerializer.SerializeToNode(m.PackOf(b), BindJson.Options)!).Set(notes(m.PackOf(b))).Set(catalogue.Catalogue, "visible"))
			.Concat(catalogue.Catalogue).DistinctBy(p => (string)p["id"]!)
			.Select(p => Clone<RulePackDto>(p, json => {
				// Only the pack whose id equals the catalogue default is flagged, and it is also
				// locked when that default equals lockedDefault.
				if((string)json["id"]!=catalogue.Default) return;
				json["isDefault"]=true;
				if(catalogue.Default==lockedDefault) json["lockedByPolicy"]=true;
			})).ToList();
		// An origin pack is added only when no listed pack has its id and version, so version 2 of
		// an id can still appear beside a bundle's version 3.
		c.AddRange(CustomisedOrigins(m).Where(b => !c.Any(a => a.Id==(string)b["id"]!&&a.Version==(string)b["version"]!)).Select(b => Clone<RulePackDto>(b, _ => {})).ToList());
		return c;
	}

	static IEnumerable<JsonObject> CustomisedOrigins(ViewMatter m) {
		// Origins equal by id and version to a pack used by a bundle are left out. Each remaining
		// origin appears once and is marked not visible.
		var a = m.Bundles.Select(b => m.PackOf(b)).ToList();
		return a.Select(p => p.CustomisedFrom).OfType<RulePackCustomisedFrom>()
			.Select(f => m.RulePacks.FirstOrDefault(p => p.Id==f.Id&&p.Version==f.Version)).OfType<RulePack>()
			.Where(b => !a.Any(p => p.Id==b.Id&&p.Version==b.Version))
			.DistinctBy(b => (b.Id, b.Version))
			.Select(b => {
				var json = (JsonObject)JsonSerializer.SerializeToNode(b, BindJson.Options)!;
				json["visible"]=false;
				return json;
			});
	}

	static JsonObject Set(this JsonObject a, RulePackLibraryNoteDto? note) {
		if(note!=null) a["library"]=JsonSerializer.SerializeToNode(note, BindJson.Options);
		return a;
	}

	static JsonObject Set(this JsonObject a, IReadOnlyList<JsonObject> b, string c) {
		// A pack with no catalogue entry of the same id, or whose entry lacks the key, gets false.
		a[c]=(bool?)b.FirstOrDefault(p => (string)p["id"]! ==(string)a["id"]!)?[c]??false;
		return a;
	}

	public static IReadOnlyList<RedactionSetDto> Sets(ViewMatter m) => m.RedactionSets.Select(s => m.SetDto(s.Id)).ToList();

	public static AudienceListDto Audiences(ViewMatter m) {
		var a = m.AudienceList;
		// A tier's rank is its position in the list, and only the first tier is marked as our
		// side. A preset takes the id of a redaction set with the same RuleKey of HiddenFrom if
		// there is one, else its own id, which it also keeps in Preset.
		return new AudienceListDto {
			Id = a.Id, Version = a.Version, Name = a.Name,
			Tiers = a.Tiers.Select((t, i) => new AudienceDto { Id = t.Id, Name = t.Name, Rank = i, OurSide = i==0?true:null }).ToList(),
			Custom = m.CustomAudiences.Select(c => new AudienceDto { Id = c.Id, Name = c.Name, Rank = m.RankOf(c.TreatAs), TreatAs = c.TreatAs }).ToList(),
			Presets = a.Presets.Select(p => new RedactionSetDto { Id = m.RedactionSets.FirstOrDefault(s => ViewMatter.RuleKey(s.HiddenFrom)==ViewMatter.RuleKey(p.HiddenFrom))?.Id ?? p.Id, Name = p.Name, HiddenFrom = p.HiddenFrom, Preset = p.Id }).ToList(),
			DefaultPresetId = m.DefaultRedactionSetId,
		};
	}

	public static IReadOnlyList<MatterTermDto> Terms(ViewMatter m) =>
		m.Terms.Select(t => new MatterTermDto { Text = t.Text, Origin = t.Origin, AddedBy = t.AddedBy, AddedAt = t.AddedAt, RedactionSetId = t.RedactionSetId }).ToList();

	public static IReadOnlyList<DocumentSourceDto> Sources(ViewMatter m) =>
		m.Sources.Select(s => Clone<DocumentSourceDto>(JsonSerializer.SerializeToNode(s, BindJson.Options)!.AsObject(), json => {
			// Every library document from this source adds to the count, but only DMS references
			// add their system.
			json["documents"]=m.Library.Count(d => d.SourceId==s.Id);
			json["dmsSystems"]=JsonSerializer.SerializeToNode(m.Library.Where(d => d.SourceId==s.Id).Select(d => d.Source).OfType<SourceRefDms>().Select(r => r.System).Distinct().ToList(), BindJson.Options);
		})).ToList();

	public static IReadOnlyList<SourceCheckGroupDto> SourceChanges(ViewMatter m) =>
		m.Ops.Where(o => o.IsGroup && o.Payload["check"]!=null).Select(g => {
			var a = JsonSerializer.Deserialize<SourceCheck>(g.Payload["check"]!, BindJson.Options)!;
			return new SourceCheckGroupDto {
				GroupId = g.Id, SourceId = a.SourceId, SourceName = m.SourceName(a.SourceId),
				Trigger = a.Trigger, CheckedAt = a.CheckedAt,
				Changes = m.ChildrenOf(g.Id).Select(c => BuildChange(m, c)).OfType<SourceChangeDto>().ToList(),
				MissingAtSource = a.MissingAtSource is { Count: > 0 } mas ? mas : null,
				ErrorKey = a.ErrorKey,
			};
		}).ToList();

	static SourceChangeDto? BuildChange(ViewMatter m, ViewOp op) {
		var kind = op.Kind switch { "sourceChange.newDocument"=>SourceChangeKind.NewDocument, "adoptVersion"=>SourceChangeKind.adoptVersion, "relink"=>SourceChangeKind.relink, _ => (SourceChangeKind?)null };
		if(kind==null) return null;
		// An operation without a document id matches no entries, so its UsedIn is empty.
		var bundles = m.Bundles.Select(b => (Bundle: b, Used: b.Entries.Where(e => op.DocumentId!=null&&e.DocumentId==op.DocumentId).ToList()));
		// A bundle counts as pinned only when every entry using the document has Pinned set to
		// true, and a null counts as unpinned.
		return new SourceChangeDto {
			OperationId = op.Id, Kind = kind.Value, DocumentId = op.DocumentId,
			Title = kind==SourceChangeKind.NewDocument?op.PayloadString("title")??"":m.Doc(op.DocumentId!)?.Title??"",
			Params = JsonSerializer.Deserialize<Dictionary<string, object?>>(op.Payload["params"]!, BindJson.Options) ?? new(),
			State = m.State(op),
			UsedIn = bundles.Where(b => b.Used.Count>0).Select(b => new SourceChangeUsedInDto { BundleName = b.Bundle.Name, Pinned = b.Used.All(e => e.Pinned==true) }).ToList(),
		};
	}
}
