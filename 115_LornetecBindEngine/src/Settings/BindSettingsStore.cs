using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Settings;
using Lornetec.Settings.Collections;
using Lornetec.Settings.Policy;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>
/// Rule packs, patterns, audience lists and numbering styles across the built-in, admin and own layers, together with
/// the Bind settings and their policy locks.
/// </summary>
public sealed class BindSettingsStore
{
    /// <summary>The settings and collection paths of the machine.</summary>
    private readonly BindSettingsSource _source;

    /// <summary>The firm library's store, if any; it is read as the "FirmLibrary" admin source.</summary>
    private readonly FirmLibrary? _firmLibrary;

    /// <summary>The machine's region name, for the neutral rule pack; unset falls back to the current culture.</summary>
    private readonly string? _region;

    /// <summary>The cover-file store, when the shell supplied one.</summary>
    private readonly CoverFiles? _covers;

    /// <summary>Id infix for new items of each list.</summary>
    private static readonly Dictionary<string, string> AdminNames = new(StringComparer.Ordinal)
    {
        ["rulePacks"] = "pack",
        ["patterns"] = "pattern",
        ["audienceLists"] = "audiences",
        ["numberingStyles"] = "style"
    };

    /// <summary>Guards the collection store; calls are rare and short.</summary>
    private readonly object _gate = new();

    /// <summary>The resolved collection layers.</summary>
    private readonly CollectionStore _store;

    /// <summary>Registry value path → ADMX policy name, for every setting the Bind ADMX definition exposes.</summary>
    private static readonly Lazy<Dictionary<string, string>> FirmNamesByKey = new(() =>
        BindAdmxDefinition.Definition.RegistryTypes
            .SelectMany(t => t.Type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (PolicyName: f.GetCustomAttributes(typeof(ManagedPolicyAttribute), false).OfType<ManagedPolicyAttribute>()
                        .FirstOrDefault()?.PolicyName,
                    Key: f.GetValue(null) is StringSetting s ? s.Key : (f.GetValue(null) as BooleanSetting)?.Key))
                .Where(x => x.PolicyName is not null && x.Key is not null)
                .Select(x => (Path: $@"{t.KeyNamespace}\{x.Key}", x.PolicyName)))
            .ToDictionary(x => x.Path, x => x.PolicyName!, StringComparer.OrdinalIgnoreCase));

    /// <summary>Settings only an admin editor may change; the pattern lists among them must name known patterns.</summary>
    private static readonly string[] AdminOnlySettings = ["alwaysOnPatternIds", "defaultOnPatternIds", "suggestionsEnabled"];

    /// <param name="source">The settings and collection paths (tests use temporary folders).</param>
    /// <param name="library">The synced firm library, if configured.</param>
    /// <param name="region">The machine region, if known; unset falls back to <see cref="CultureInfo.CurrentCulture"/>.</param>
    /// <param name="covers">The cover-file store, when the shell supplied one.</param>
    public BindSettingsStore(BindSettingsSource source, FirmLibrary? library = null, string? region = null, CoverFiles? covers = null)
    {
        _source = source;
        _firmLibrary = library;
        _region = region;
        _covers = covers;
        _store = new CollectionStore(
            BindSettingsStorage.Format,
            source.UserCollection,
            source.UserCollectionBackup,
            AdminSources(source, library),
            name => BuiltIns.Shipped(name),
            null);
    }

    /// <summary>The cover-file store, when the shell supplied one.</summary>
    public CoverFiles? Covers => _covers;

    /// <summary>The source tag of the editor's own items: "admin" while editing admin defaults, else "user".</summary>
    private string OwnName => _source.AdminEditor ? "admin" : "user";

    /// <summary>The admin-managed list settings and the lists each one may fill.</summary>
    private static (string Name, StringSetting Setting, string[] Display)[] RegistryStrings(BindSettingsSource a) =>
    [
        ("AdminRulePacks", a.AdminRulePacks, ["rulePacks", "numberingStyles"]),
        ("AdminPatterns", a.AdminPatterns, ["patterns"]),
    ];

    /// <summary>The admin sources: each admin list setting without its withdrawn items, then the firm library.</summary>
    private static AdminSource[] AdminSources(BindSettingsSource a, FirmLibrary? library)
    {
        var sources = RegistryStrings(a)
            .Select(p => new AdminSource(p.Name, () => WithoutWithdrawn(p.Setting.Value), p.Display))
            .ToList();
        // The admin lists come first and the firm library last, in this order.
        if (library is not null)
        {
            sources.Add(new AdminSource(nameof(FirmLibrary), library.Collection, null));
        }

        return sources.ToArray();
    }

    /// <summary>The document minus the items its own feed lists as withdrawn (<c>"id@version"</c>).</summary>
    private static string WithoutWithdrawn(string document)
    {
        var withdrawn = Withdrawn(document);
        if (withdrawn.Count == 0)
        {
            return document;
        }

        var root = JsonNode.Parse(document)!.AsObject();
        foreach (var kind in BindSettingsStorage.Kinds)
        {
            if (root[kind] is JsonArray items)
            {
                // The matches are listed first because removing items while enumerating the array
                // would throw. Only the exact "id@version" goes; other versions of the same id
                // stay.
                foreach (var item in items.OfType<JsonObject>().Where(i => withdrawn.Contains($"{i["id"]}@{i["version"]}")).ToList())
                {
                    items.Remove(item);
                }
            }
        }

        return root.ToJsonString();
    }

    /// <summary>The feed's withdrawn <c>"id@version"</c> refs; empty when the document is not readable.</summary>
    private static HashSet<string> Withdrawn(string document)
    {
        try
        {
            // A single non-string entry makes the whole withdrawn list count as empty.
            return (JsonNode.Parse(document) as JsonObject)?["withdrawn"] is JsonArray w && w.All(x => x?.GetValueKind() == JsonValueKind.String)
                ? w.Select(x => x!.GetValue<string>()).ToHashSet(StringComparer.Ordinal)
                : [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>The firm library's store; <c>null</c> without a configured cache.</summary>
    public FirmLibrary? Library => _firmLibrary;

    /// <summary>
    /// The notes for admin rule packs: withdrawn by an admin feed, the firm library's own note, and the version the
    /// catalogue offers when it differs and is newer or the pack is withdrawn. Other packs have no note.
    /// </summary>
    public Func<RulePack, RulePackLibraryNoteDto?> LibraryNotes()
    {
        // The raw setting values are read here because WithoutWithdrawn has already removed the
        // withdrawn items from the collection the store sees.
        var lists = RegistryStrings(_source).Select(p => p.Setting.Value).ToList();
        var withdrawn = lists.SelectMany(Withdrawn).ToHashSet(StringComparer.Ordinal);
        var libraryNotes = _firmLibrary?.Notes(lists
            .SelectMany(l => CollectionContent.Parse(BindSettingsStorage.Format, l).Collection.Items.GetValueOrDefault("rulePacks") ?? [])
            .Select(p => (string)p["id"]!)
            .ToHashSet());
        // RulePackCatalogue takes _gate itself. When an id repeats, the first pack in catalogue
        // order gives the version.
        var libraryVersions = RulePackCatalogue().Packs
            .Where(p => (string?)p["source"] == "admin")
            .GroupBy(p => (string?)p["id"])
            .ToDictionary(g => g.Key ?? "", g => (string)g.First()["version"]!);
        return pack =>
        {
            if (pack.Source != RulePackSource.Admin)
            {
                return null;
            }

            // A feed withdrawal wins over the firm library's own note.
            var note = withdrawn.Contains($"{pack.Id}@{pack.Version}")
                ? new RulePackLibraryNoteDto { Withdrawn = true }
                : libraryNotes?.Invoke(pack);
            var version = libraryVersions.GetValueOrDefault(pack.Id);
            // An offered version appears when it differs from the pack's version and is newer, or
            // for a withdrawn pack even when older. For example, withdrawn 2.0 with catalogue 1.5
            // is offered 1.5; a live 2.0 with catalogue 1.5 keeps only its note.
            if (version is null || version == pack.Version
                || (note?.Withdrawn != true && CompareVersions(version, pack.Version) <= 0))
            {
                return note;
            }

            return (note ?? new RulePackLibraryNoteDto()) with { OfferedVersion = version };
        };
    }

    /// <summary>Dotted version compare: numeric parts as numbers, others ordinally; missing parts count as "0".</summary>
    internal static int CompareVersions(string a, string b)
    {
        var left = a.Split('.');
        var right = b.Split('.');
        // Missing parts count as "0", so "1" equals "1.0". Numeric parts compare as numbers, so
        // "1.10" is after "1.9". A non-numeric part compares ordinally, so "1.a" is after "1.2".
        for (var i = 0; i < Math.Max(left.Length, right.Length); i++)
        {
            var l = i < left.Length ? left[i] : "0";
            var r = i < right.Length ? right[i] : "0";
            var order = int.TryParse(l, out var x) && int.TryParse(r, out var y) ? x.CompareTo(y) : string.CompareOrdinal(l, r);
            if (order != 0)
            {
                return order;
            }
        }

        return 0;
    }

    /// <summary>The firm library's status, including the problems the collection store found in its list.</summary>
    public LibraryStatusDto? LibraryStatus()
    {
        if (_firmLibrary is null)
        {
            return null;
        }

        var status = _firmLibrary.Status();
        List<AdminProblem> problems;
        lock (_gate)
        {
            // Only the problems the store reports for the firm library source are added.
            problems = _store.Load().AdminProblems.Where(p => p.Name == nameof(FirmLibrary)).ToList();
        }

        return status with
        {
            Diagnostics = [.. status.Diagnostics, .. problems.Select(p => FirmLibrary.Diagnostic(LibraryDiagnosticKey.ListInvalid, status.Version, p.Problem))],
        };
    }

    /// <summary>Syncs the firm library and returns its status, including the collection's diagnostics.</summary>
    public async Task<LibraryStatusDto?> SyncLibrary()
    {
        if (_firmLibrary is null)
        {
            return null;
        }

        await _firmLibrary.SyncAsync().ConfigureAwait(false);
        return LibraryStatus();
    }

    /// <summary>Registers the settings, rule-pack, style, pattern and audience-list handlers on the router.</summary>
    public static void Register(BindBridgeRouter router, BindSettingsStore settings)
    {
        // A due library sync is started before the settings are read.
        router.Handle<object?, BindSettingsDto>("settings.get", (_, _, _) =>
        {
            settings.Library?.SyncIfDue(FirmLibrary.SettingsInterval);
            return Task.FromResult(settings.Get());
        });
        router.Handle<object?, LibraryStatusDto?>("settings.syncLibrary", (_, _, _) => settings.SyncLibrary());
        router.Handle<JsonObject, object?>("settings.set", (r, _, _) =>
            DefenseTask(() => settings.Apply(r["values"]!.AsObject())));
        router.Handle<object?, object?>("settings.reset", (_, _, _) => DefenseTask(settings.ResetAll));
        router.Handle<JsonObject, RulePackImportResultDto>("rulePacks.save", (r, _, _) =>
            Task.FromResult(settings.SaveRulePack(r["rulePack"]!.AsObject())));
        router.Handle<JsonObject, RulePackDto>("rulePacks.duplicate", (r, _, _) =>
            Task.FromResult(settings.DuplicatePack((string)r["rulePackId"]!, (string)r["name"]!)));
        router.Handle<RulePacksCreateRequest, RulePackImportResultDto>("rulePacks.create", (r, _, _) =>
            Task.FromResult(settings.CreatePack(r.Name, r.Values)));
        router.Handle<object?, RulePack>("rulePacks.neutralBase", (_, _, _) => Task.FromResult(settings.NeutralBase()));

        // Without a cover store the call fails as workerUnavailable.
        router.Handle<RulePacksAttachCoverRequest, CoverAttachResultDto>("rulePacks.attachCover", (r, _, ct) =>
            settings.Covers?.AttachAsync(r.Path, r.Paper, ct)
            ?? throw new BindQueryException("workerUnavailable"));
        router.Handle<JsonObject, object?>("rulePacks.delete", (r, _, _) =>
            DefenseTask(() => settings.Delete("rulePacks", (string)r["rulePackId"]!)));
        router.Handle<JsonObject, NumberingStyleDto>("numberingStyles.save", (r, _, _) =>
        {
            // The request's style is cloned before its name is set, so the request object is not
            // changed.
            var style = r["style"]!.DeepClone().AsObject();
            style["name"] = (string?)r["name"];
            return Task.FromResult(settings.CreateOrCustomise<NumberingStyleDto>("numberingStyles", style, (string?)r["basedOn"]));
        });
        router.Handle<JsonObject, object?>("numberingStyles.delete", (r, _, _) =>
            DefenseTask(() => settings.Delete("numberingStyles", (string)r["styleId"]!)));
        router.Handle<JsonObject, object?>("patterns.delete", (r, _, _) =>
            DefenseTask(() => settings.Delete("patterns", (string)r["patternId"]!)));
        router.Handle<JsonObject, PatternDto>("patterns.save", (r, _, _) =>
            Task.FromResult(settings.CreateOrCustomise<PatternDto>("patterns", r["pattern"]!.AsObject(), (string?)r["basedOn"])));
        router.Handle<JsonObject, object?>("audienceLists.delete", (r, _, _) =>
            DefenseTask(() => settings.Delete("audienceLists", (string)r["listId"]!)));
        router.Handle<object?, DefaultPatternsDto>("patterns.defaults", (_, _, _) => Task.FromResult(settings.DefaultPatterns()));
    }

    /// <summary>A router with the settings handlers alone, without a matter session.</summary>
    public static BindBridgeRouter Router(BindSettingsStore settings)
    {
        var router = new BindBridgeRouter(new NoMatter(), new PayloadGuard(new ViewUrlStore(64L * 1024 * 1024), false));
        Register(router, settings);
        return router;
    }

    /// <summary>
    /// Merges the collections and settings a file carries into the editor's own layer: an item with a new id is added;
    /// one identical to the item of its id is skipped; a changed one, or one whose id names an unreadable item, is added
    /// under a fresh id with " (imported)" on its name unless such a copy is already there. Settings the file holds that
    /// are neither locked nor set are applied when they differ from the default. <c>false</c> when the own layer is not
    /// editable or cannot be saved.
    /// </summary>
    public bool Merge(JsonObject file)
    {
        lock (_gate)
        {
            var loaded = _store.Load();
            if (!loaded.IsEditable)
            {
                return false;
            }

            var doc = loaded.Own;
            foreach (var list in BindSettingsStorage.Kinds)
            {
                foreach (var pack in file[list]?.AsArray().OfType<JsonObject>() ?? [])
                {
                    var id = (string?)pack["id"];
                    var existing = doc.Items[list].FirstOrDefault(x => (string?)x["id"] == id);
                    var incoming = pack.DeepClone().AsObject();
                    incoming["source"] = OwnName;
                    if (existing is not null && (JsonNode.DeepEquals(existing, pack) || JsonNode.DeepEquals(existing, incoming)))
                    {
                        continue;
                    }

                    // An id held by an unreadable own item is never overwritten; the incoming item
                    // becomes a renamed copy instead.
                    if (existing is not null || doc.ErrorItems.Any(e => e.List == list && e.Id == id))
                    {
                        var importedName = (string?)pack["name"] + " (imported)";
                        // A second import of the same changed file finds the earlier " (imported)"
                        // copy with equal content and adds nothing. Id and name are left out of
                        // that comparison.
                        if (doc.Items[list].Any(x => (string?)x["name"] == importedName
                                                     && JsonNode.DeepEquals(NoIdName(x), NoIdName(incoming))))
                        {
                            continue;
                        }

                        // doc is loaded.Own, so NewId sees the items this loop has already added,
                        // and two imports into one list get distinct ids.
                        incoming["id"] = NewId(loaded, list);
                        incoming["name"] = importedName;
                    }

                    doc.Items[list].Add(incoming);
                }
            }

            // Collections are saved before any setting is touched, so a failed save leaves the
            // settings as they were.
            if (_store.Save(doc).Status != CollectionSaveStatus.Saved)
            {
                return false;
            }

            var incomingValues = file["values"] as JsonObject ?? new JsonObject();
            var defaults = BuiltIns.SettingsDefaults;
            foreach (var field in Fields(_source).Where(f => !f.Locked() && incomingValues[f.Name] is not null))
            {
                var value = incomingValues[field.Name];
                // Only settings with no explicit value take the file's value, and only when it
                // differs from the default, so a merge never overrides a choice already made.
                if (!field.IsSet() && !JsonNode.DeepEquals(value, defaults[field.Name]))
                {
                    field.Write(value);
                }
            }

            return true;
        }
    }

    /// <summary>The own layer's items of every kind, without their source tags.</summary>
    public JsonObject OwnContent()
    {
        lock (_gate)
        {
            var own = _store.Load().Own;
            var content = new JsonObject();
            foreach (var kind in BindSettingsStorage.Kinds)
            {
                content[kind] = new JsonArray(own.Items[kind].Select(i =>
                {
                    var copy = i.DeepClone().AsObject();
                    // The source tag is dropped so the export can be merged into either layer;
                    // Merge tags items again.
                    copy.Remove("source");
                    return (JsonNode?)copy;
                }).ToArray());
            }

            return content;
        }
    }

    /// <summary>Replaces the own layer's items of every kind with the given lists, tagged with the own source.</summary>
    public bool ReplaceOwn(JsonObject lists)
    {
        lock (_gate)
        {
            var doc = _store.Load().Own;
            foreach (var list in BindSettingsStorage.Kinds)
            {
                doc.Items[list].Clear();
                // Non-object entries are skipped, and a kind missing from lists is emptied.
                doc.Items[list].AddRange((lists[list] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(Owned));
            }

            return _store.Save(doc).Status == CollectionSaveStatus.Saved;
        }
    }

    /// <summary>A copy of the item without its id and name, for comparing content.</summary>
    private static JsonObject NoIdName(JsonObject x)
    {
        var clone = x.DeepClone().AsObject();
        clone.Remove("id");
        clone.Remove("name");
        return clone;
    }

    /// <summary>Whether users may open a pack for update.</summary>
    public bool AllowUpdateInMatter => _source.AllowUpdateInMatter.Value;

    /// <summary>Whether users may customise a pack into their own.</summary>
    public bool AllowCustomiseInMatter => _source.AllowCustomiseInMatter.Value;

    /// <summary>The active pattern catalogue for the find box, with the regex switch.</summary>
    public FindPatterns FindPatterns()
    {
        lock (_gate)
        {
            return new FindPatterns(Catalogue(_store.Load(), "patterns").Select(p => p.Deserialize<PatternDto>(BindJson.Options)!).ToList(),
                _source.AllowRegex.Value);
        }
    }

    /// <summary>
    /// <paramref name="settings"/>'s catalogue, or the built-in patterns with regex off.
    /// </summary>
    public static FindPatterns FindPatternsOf(BindSettingsStore? settings) =>
        settings?.FindPatterns() ?? new FindPatterns(BuiltIns.Patterns, false);

    /// <summary>The active numbering-style list.</summary>
    public IReadOnlyList<NumberingStyleDto> NumberingStyles()
    {
        lock (_gate)
        {
            return Catalogue(_store.Load(), "numberingStyles").Select(s => s.Deserialize<NumberingStyleDto>(BindJson.Options)!).ToList();
        }
    }

    /// <summary>The default numbering style the setting names; null when unset or not in the catalogue.</summary>
    public NumberingStyleDto? DefaultNumberingStyle()
    {
        var id = _source.DefaultNumberingStyleId.Value;
        return string.IsNullOrEmpty(id) ? null : NumberingStyles().FirstOrDefault(s => s.Id == id);
    }

    /// <summary>
    /// The pattern ids preselected in the redact dialog, in catalogue order: the always-on ones, and those on by default
    /// or opted in and not opted out, always-on ones included.
    /// </summary>
    public DefaultPatternsDto DefaultPatterns()
    {
        lock (_gate)
        {
            var values = SettingsValues();
            var alwaysOn = StringList(values["alwaysOnPatternIds"]);
            var userOff = StringList(values["userOffPatternIds"]);
            // userOff cannot remove an always-on id, since always-on ids are added after the
            // filter. For example, defaultOn [a,b], userOn [c], userOff [b,d] and alwaysOn [d]
            // give a, c, d.
            var defaults = StringList(values["defaultOnPatternIds"]).Concat(StringList(values["userOnPatternIds"]))
                .Where(id => !userOff.Contains(id)).Concat(alwaysOn).ToHashSet();

            // Ids not in the catalogue are dropped, and the output follows catalogue order, not
            // setting order.
            var listed = Catalogue(_store.Load(), "patterns").Select(p => (string)p["id"]!).ToList();
            return new DefaultPatternsDto
            {
                AlwaysOn = listed.Where(alwaysOn.Contains).ToList(),
                On = listed.Where(defaults.Contains).ToList(),
            };
        }
    }

    /// <summary>The value of a setting as text when policy sets it; otherwise null.</summary>
    public string? PolicyDefault(string field)
    {
        lock (_gate)
        {
            // The name must be a known field, since Single throws otherwise.
            var setting = Fields(_source).Single(f => f.Name == field);
            return setting.Tier().IsPolicy() && setting.Read() is { } value ? PolicyString(value) : null;
        }
    }

    /// <summary>
    /// The active rule packs in catalogue order — <c>visible</c> stamped per pack (own packs hidden while user-defined
    /// packs are disallowed) — with the default pack's id: the setting when it names a visible pack, else the first
    /// visible one.
    /// </summary>
    public (IReadOnlyList<JsonObject> Packs, string? DefaultId) RulePackCatalogue()
    {
        lock (_gate)
        {
            var values = SettingsValues();
            var allowUserDefined = (bool)values["allowUserDefined"]!;
            var all = Catalogue(_store.Load(), "rulePacks").ToList();
            foreach (var p in all)
            {
                // Catalogue returns copies, so stamping visible never reaches the store. Admin and
                // built-in packs are always visible.
                p["visible"] = (string?)p["source"] != OwnName || allowUserDefined;
            }

            var visible = all.Where(p => (bool)p["visible"]!).ToList();
            var wanted = (string?)values["defaultPackId"];
            var defaultPack = visible.FirstOrDefault(p => (string?)p["id"] == wanted);
            // A warning is given only for a non-empty id that names no visible pack; it is then
            // replaced by the first visible pack.
            if (defaultPack is null && !string.IsNullOrEmpty(wanted))
            {
                System.Diagnostics.Trace.TraceWarning($"bind: default rule pack {wanted} is {(all.Any(p => (string?)p["id"] == wanted) ? "hidden" : "missing")}; the first visible one is the default");
            }

            defaultPack ??= visible.FirstOrDefault();
            // Hidden packs stay in the returned list; only the default is chosen among visible
            // ones.
            return (all, (string?)defaultPack?["id"]);
        }
    }

    /// <summary>Whether suggestions may be offered.</summary>
    public bool SuggestionsEnabled => _source.SuggestionsEnabled.Value;

    /// <summary>The audience list with the given id and version.</summary>
    public JsonObject? AudienceList(string id, string version)
    {
        lock (_gate)
        {
            return Catalogue(_store.Load(), "audienceLists").FirstOrDefault(l => (string?)l["id"] == id && (string?)l["version"] == version);
        }
    }

    /// <summary>Effective values, locks, admin problems, error items and every catalogue.</summary>
    public BindSettingsDto Get()
    {
        lock (_gate)
        {
            var snapshot = _store.Load();
            // Firm library problems are reported through LibraryStatus instead.
            var problems = snapshot.AdminProblems.Where(p => p.Name != nameof(FirmLibrary)).ToList();
            var unreadable = problems.Where(p => p.List is null).Select(p => p.Name).ToList();
            var result = new JsonObject
            {
                ["values"] = SettingsValues(),
                ["locked"] = new JsonArray(Fields(_source).Where(f => f.Locked()).Select(f => (JsonNode?)f.Name).ToArray()),
                ["invalidPolicies"] = StringArray(unreadable),
                ["partialPolicies"] = StringArray(problems.Where(p => p.List is not null).Select(p => p.Name).Except(unreadable)),
                ["skippedAudienceLists"] = new JsonArray(),
                ["editable"] = snapshot.IsEditable,
                ["errorItems"] = new JsonArray([.. snapshot.SetAside.Select(s => ErrorItem(s.List, (string)s.Item["id"]!, (string)s.Item["name"]!, s.IdTaken ? "idTaken" : "nameTaken")), .. snapshot.Own.ErrorItems.Where(e => e.Id is not null).Select(e => ErrorItem(e.List, e.Id!, e.Name ?? e.Id!, "unreadable"))]),
            };
            if (!snapshot.IsEditable)
            {
                result["warning"] = "settingsUnreadable";
            }

            foreach (var list in BindSettingsStorage.Kinds)
            {
                result[list] = new JsonArray(Catalogue(snapshot, list).ToArray<JsonNode?>());
            }

            return result.Deserialize<BindSettingsDto>(BindJson.Options)!;
        }
    }

    /// <summary>Every setting with its value, source and lock, plus the diagnostics for the settings cards.</summary>
    public EffectiveSettingsDto Effective(BindShellSettings shell)
    {
        lock (_gate)
        {
            var snapshot = _store.Load();
            var values = SettingsValues();
            var settings = Fields(_source)
                .Select(f => Entry(f.Name, f.Kind, @"Bind\Settings", f.Key, f.Tier(), PolicyString(values[f.Name])))
                .ToList();
            var diagnostics = new List<SettingsDiagnosticDto>();

            // Admin lists: the ids of the active admin items the setting ships, and whether the setting reads.
            foreach (var (name, setting, display) in RegistryStrings(_source))
            {
                // This parse is separate from the snapshot, so it gives the ids this setting
                // itself ships. Admin items from other sources are left out of its row.
                var parsed = CollectionContent.Parse(BindSettingsStorage.Format.ForAdmin(), setting.Value);
                var shipped = parsed.State == CollectionState.Ok
                    ? display.SelectMany(l => parsed.Collection.Items[l]).Select(x => (string)x["id"]!).ToHashSet(StringComparer.Ordinal)
                    : [];
                var active = display.SelectMany(l => snapshot.Managed(l))
                    .Where(i => i.Origin == ItemOrigin.Admin)
                    .Select(i => (string)i.Item["id"]!)
                    .Where(shipped.Contains);
                settings.Add(Entry(name, EffectiveSettingKind.List, @"Bind\Settings", setting.Key, setting.Tier, string.Join(",", active)));
                var invalid = snapshot.AdminProblems.Where(p => p.Name == name).ToList();
                // A problem with no list means the whole setting could not be read. Otherwise only
                // some items were ignored, and those are named.
                if (invalid.Any(p => p.List is null))
                {
                    diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Unreadable, name, setting.Tier));
                }
                else if (invalid.Count > 0)
                {
                    var invalidIds = parsed.Collection.ErrorItems.Where(e => display.Contains(e.List)).Select(e => e.Name ?? e.Id ?? "?").ToList();
                    diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Ignored, name, setting.Tier) with { Items = invalidIds.Count > 0 ? invalidIds : null });
                }
            }

            // Settings naming a catalogue item must name one that exists (a visible one, for packs).
            var catalogueIds = new Dictionary<string, IEnumerable<string>>
            {
                ["defaultPackId"] = RulePackCatalogue().Packs.Where(p => (bool)p["visible"]!).Select(p => (string)p["id"]!),
                ["defaultNumberingStyleId"] = Catalogue(snapshot, "numberingStyles").Select(s => (string)s["id"]!),
            };
            // Only a value set by policy or changed from the default is checked, so an untouched
            // default never reports Missing.
            foreach (var field in Fields(_source).Where(f => catalogueIds.ContainsKey(f.Name) && IsPolicyOrChanged(f)))
            {
                var value = (string?)values[field.Name];
                if (!catalogueIds[field.Name].Contains(value))
                {
                    diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Missing, field.Name, field.Tier()) with { Items = [value ?? ""] });
                }
            }

            // The admin pattern lists must name known patterns.
            var knownPatternIds = Catalogue(snapshot, "patterns").Select(x => (string)x["id"]!).ToHashSet();
            // Of the admin-only settings, this keeps only the list kinds, which are the two
            // pattern lists.
            foreach (var field in Fields(_source).Where(f => AdminOnlySettings.Contains(f.Name) && f.Kind == EffectiveSettingKind.List))
            {
                var missing = StringList(values[field.Name]).Where(id => !knownPatternIds.Contains(id)).ToList();
                if (missing.Count > 0)
                {
                    diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Missing, field.Name, field.Tier()) with { Items = missing });
                }
            }

            var fileTypes = shell.IntakeFileTypes;
            settings.Add(Entry("intakeIncludeSubfolders", EffectiveSettingKind.Boolean, @"Bind\Settings", shell.IntakeIncludeSubfolders.Key, shell.IntakeIncludeSubfolders.Tier, BoolText(shell.IntakeIncludeSubfolders.Value)));
            settings.Add(Entry("intakeFileTypes", EffectiveSettingKind.List, @"Bind\Settings", fileTypes.Key, fileTypes.Tier, fileTypes.Value));
            var (recognised, unrecognised) = BindShellSettings.FileTypes(fileTypes.Value);
            // A list is reported only when nothing in it is recognised; some unknown entries
            // beside known ones pass.
            if (unrecognised.Count > 0 && recognised.Count == 0)
            {
                diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Unrecognised, "intakeFileTypes", fileTypes.Tier));
            }

            var imanage = shell.ImanageServerUrl;
            var parsedUrl = ParseServerUrl(imanage.Value);
            // Only the host is shown, not the whole address.
            settings.Add(Entry("imanageServerUrl", EffectiveSettingKind.Value, @"Bind\iManage", imanage.Key, imanage.Tier, parsedUrl?.Host ?? ""));
            // A blank address is allowed. An address that does not parse has no scheme and is
            // reported as well as a plain http one.
            if (!string.IsNullOrWhiteSpace(imanage.Value) && parsedUrl?.Scheme != Uri.UriSchemeHttps)
            {
                diagnostics.Add(Diagnostic(SettingsDiagnosticKey.Invalid, "imanageServerUrl", imanage.Tier));
            }

            return new EffectiveSettingsDto { Settings = settings, Library = LibraryStatus(), Diagnostics = diagnostics };
        }
    }

    /// <summary>Parses the server address, adding https:// when no scheme is given; null when blank or not a URL.</summary>
    private static Uri? ParseServerUrl(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        return Uri.TryCreate(value.Contains("://", StringComparison.Ordinal) ? value.Trim() : $"https://{value.Trim()}", UriKind.Absolute, out var uri)
            ? uri
            : null;
    }

    /// <summary>A row for the effective list, located by its registry value path.</summary>
    private static EffectiveSettingDto Entry(string name, EffectiveSettingKind kind, string ns, string key,
        SettingTier tier, string value) => new()
    {
        Key = ParseName<EffectiveSettingKey>(name),
        Kind = kind,
        Value = value,
        Source = Source(tier),
        Locked = tier.IsPolicy() || tier == SettingTier.Required,
        Policy = FirmNamesByKey.Value.GetValueOrDefault($@"{ns}\{key}"),
        RegistryValue = $@"{ns}\{key}",
    };

    /// <summary>One card note for a setting and its current source tier.</summary>
    private static SettingsDiagnosticDto Diagnostic(SettingsDiagnosticKey key, string setting, SettingTier tier) => new()
    {
        Key = key,
        Setting = ParseName<EffectiveSettingKey>(setting),
        Source = Source(tier),
    };

    /// <summary>Maps the tier to the API source.</summary>
    private static SettingSource Source(SettingTier tier) => tier switch
    {
        SettingTier.Managed => SettingSource.CentreManaged,
        SettingTier.SharedWithAdmin or SettingTier.RequiredSharedWithAdmin => SettingSource.AdminDefault,
        SettingTier.OwnWithFallback => SettingSource.ProductDefault,
        SettingTier.Required => SettingSource.CentreSuggested,
        _ => SettingSource.User,
    };

    /// <summary>An enum value from its JSON name.</summary>
    private static T ParseName<T>(string name) => JsonSerializer.Deserialize<T>($"\"{name}\"", BindJson.Options)!;

    /// <summary>A value as registry text: lists join with commas, booleans are "true" or "false", numbers as written.</summary>
    private static string PolicyString(JsonNode? value) => value switch
    {
        JsonArray list => string.Join(",", list.Select(x => (string)x!)),
        JsonValue v when v.GetValueKind() is JsonValueKind.True or JsonValueKind.False => BoolText(v.GetValue<bool>()),
        JsonValue v when v.GetValueKind() is JsonValueKind.Number => v.ToJsonString(),
        _ => (string?)value ?? "",
    };

    /// <summary>The boolean as lower-case text.</summary>
    private static string BoolText(bool value) => value ? "true" : "false";

    /// <summary>
    /// Duplicates are removed, since several problems can name the same setting.
    /// </summary>
    private static JsonArray StringArray(IEnumerable<string> values) => new([.. values.Distinct().Select<string, JsonNode>(x => x)]);

    /// <summary>
    /// Writes the changed settings. A changed locked setting is refused; settings only an admin may change are skipped for
    /// users, as are settings the request leaves out.
    /// </summary>
    private void Apply(JsonObject settings)
    {
        lock (_gate)
        {
            var current = SettingsValues();
            var fields = Fields(_source);
            // Every locked field is checked before anything is written, so a refused request
            // changes nothing.
            var forbidden = fields.FirstOrDefault(f => f.Locked() && settings[f.Name] is not null && !JsonNode.DeepEquals(settings[f.Name], current[f.Name]));
            if (forbidden is not null)
            {
                throw new BindQueryException("settingLocked", new Dictionary<string, object?> { ["setting"] = forbidden.Name });
            }

            foreach (var field in fields.Where(f => !f.Locked()
                                                    && (_source.AdminEditor || !AdminOnlySettings.Contains(f.Name))
                                                    && settings[f.Name] is not null
                                                    && !JsonNode.DeepEquals(settings[f.Name], current[f.Name])))
            {
                field.Write(settings[field.Name]);
            }
        }
    }

    /// <summary>Resets the own collection layer.</summary>
    private void ResetAll()
    {
        lock (_gate)
        {
            ThrowIfFailed(_store.Reset());
        }
    }

    /// <summary>Saves an edited own rule pack in place.</summary>
    private RulePackImportResultDto SaveRulePack(JsonObject rulePack)
    {
        lock (_gate)
        {
            // The read-only check runs before the user-mode check, so settingsReadOnly wins when
            // both apply.
            var loaded = Writable();
            RequireUserMode();
            // Only an id already in the own layer is saved in place; admin or built-in packs must
            // be duplicated.
            if (!ContainsId(loaded.Own, "rulePacks", (string?)rulePack["id"]))
            {
                throw new BindQueryException("notEditable");
            }

            return Checked(loaded, rulePack, replaceOwn: true);
        }
    }

    /// <summary>Copies a rule pack under a new id and the requested name, at version 1.</summary>
    private RulePackDto DuplicatePack(string rulePackId, string name)
    {
        lock (_gate)
        {
            var loaded = Writable();
            RequireUserMode();
            // ManagedAndOwn yields copies, so renaming and resetting the version here leaves the
            // source pack untouched. WriteCopy then replaces the id and source.
            var source = ManagedAndOwn(loaded, "rulePacks").FirstOrDefault(p => (string?)p["id"] == rulePackId) ?? throw new BindQueryException("notFound");
            source["name"] = name;
            source["version"] = "1";
            return PackDto(WriteCopy(loaded, "rulePacks", source, replaceOwn: false));
        }
    }

    /// <summary>
    /// Creates a named rule pack from the neutral pack and the given values, after the rule-pack checks. When it is the
    /// only visible pack and the user may set the default, it becomes the default pack.
    /// </summary>
    private RulePackImportResultDto CreatePack(string? name, RulePackCreateValues? values)
    {
        lock (_gate)
        {
            var loaded = Writable();
            RequireUserMode();
            if (string.IsNullOrWhiteSpace(name))
            {
                return NotOkPack("name", "required");
            }

            var pack = NeutralTemplate(values);
            pack["name"] = name;
            var problems = RulePackChecks.Problems(pack.Deserialize<RulePack>(BindJson.Options)!);
            if (problems.Count > 0)
            {
                return new RulePackImportResultNotOkDto
                {
                    Errors = [.. problems.Select(p => new RulePackImportResultErrorDto { Path = p.Path, Key = p.Key })],
                };
            }

            var copy = WriteCopy(loaded, "rulePacks", pack, replaceOwn: false);
            var visible = RulePackCatalogue().Packs.Where(p => (bool)p["visible"]!).Select(p => (string)p["id"]!).ToList();
            // A pack becomes the default only when it is the only visible one and the user may
            // edit the default.
            if (visible.Count == 1 && visible[0] == (string?)copy["id"] && _source.DefaultPackId.IsUserEditable)
            {
                _source.DefaultPackId.Value = (string)copy["id"]!;
            }

            return OkPack(copy);
        }
    }

    /// <summary>The neutral rule pack for the region and the default numbering style.</summary>
    private JsonObject NeutralTemplate(RulePackCreateValues? values) =>
        NeutralRulePack.Of(_region ?? CultureInfo.CurrentCulture.Name, DefaultNumberingStyle(), values);

    /// <summary>The neutral rule pack as a catalogue item: id "neutral", name "Standard".</summary>
    public JsonObject NeutralPack()
    {
        lock (_gate)
        {
            var pack = NeutralTemplate(null);
            pack["id"] = "neutral";
            pack["name"] = "Standard";
            return pack;
        }
    }

    /// <summary>The neutral rule pack the client builds new packs on.</summary>
    private RulePack NeutralBase()
    {
        lock (_gate)
        {
            return NeutralTemplate(null).Deserialize<RulePack>(BindJson.Options)!;
        }
    }

    /// <summary>Saves a named item: in place when not based on another, else as a new copy.</summary>
    private T CreateOrCustomise<T>(string listName, JsonObject item, string? basedOn)
    {
        lock (_gate)
        {
            var loaded = Writable();
            RequireUserMode();
            if (string.IsNullOrWhiteSpace((string?)item["name"]))
            {
                throw new BindQueryException("required");
            }

            // Without basedOn the item is written in place, but only if the own layer already
            // holds its id; otherwise it gets a fresh id.
            return WriteCopy(loaded, listName, item, replaceOwn: basedOn is null).Deserialize<T>(BindJson.Options)!;
        }
    }

    /// <summary>
    /// Deletes an own item, or an unreadable own item by id; anything else is not editable. A user-editable default that
    /// named the deleted pack or style goes back to its default.
    /// </summary>
    private void Delete(string listName, string id)
    {
        lock (_gate)
        {
            var own = Writable().Own;
            if (!ContainsId(own, listName, id))
            {
                if (!own.ErrorItems.Any(e => e.List == listName && e.Id == id))
                {
                    throw new BindQueryException("notEditable");
                }

                // An unreadable own item has no readable content, so it is removed by id alone.
                ThrowIfFailed(_store.RemoveErrorItem(listName, id));
                return;
            }

            var items = own.Items[listName];
            items.Remove(items.First(x => (string?)x["id"] == id));
            // The default is reset only after the save succeeds; ThrowIfFailed leaves the setting
            // unchanged on failure.
            ThrowIfFailed(_store.Save(own));
            var setting = listName switch
            {
                "rulePacks" => _source.DefaultPackId,
                "numberingStyles" => _source.DefaultNumberingStyleId,
                _ => null,
            };
            // A default set by policy or the admin is left as it is even when it names the deleted
            // item.
            if (setting is not null && setting.IsUserEditable && setting.Value == id)
            {
                setting.Value = setting.DefaultValue;
            }
        }
    }

    /// <summary>Saves a rule pack without its display-only fields; a blank name is refused.</summary>
    private RulePackImportResultDto Checked(CollectionSnapshot loaded, JsonObject rulePack, bool replaceOwn)
    {
        var pack = rulePack.DeepClone().AsObject();
        // These fields are added by the catalogue and PackDto for display and must not be stored.
        pack.Remove("visible");
        pack.Remove("lockedByPolicy");
        pack.Remove("customisedFrom");
        if (string.IsNullOrWhiteSpace((string?)pack["name"]))
        {
            return NotOkPack("name", "required");
        }

        return OkPack(WriteCopy(loaded, "rulePacks", pack, replaceOwn));
    }

    private void RequireUserMode()
    {
        // The admin editor may always edit; users only while user-defined items are allowed.
        if (!_source.AdminEditor && !_source.AllowUserDefined.Value)
        {
            throw new BindQueryException("userDefinedDisallowed");
        }
    }

    /// <summary>The defaults overlaid with every setting that has a value.</summary>
    private JsonObject SettingsValues()
    {
        var values = BuiltIns.SettingsDefaults.DeepClone().AsObject();
        foreach (var field in Fields(_source))
        {
            // List and text fields read null without an explicit value, so the default stays.
            // Boolean and integer fields always give a value.
            var value = field.Read();
            if (value is not null)
            {
                values[field.Name] = value;
            }
        }

        return values;
    }

    /// <summary>Whether policy sets the field or it holds an explicit value other than the default.</summary>
    private static bool IsPolicyOrChanged(Field field) =>
        field.Tier().IsPolicy() || field.IsSet() && !JsonNode.DeepEquals(field.Read(), BuiltIns.SettingsDefaults[field.Name]);

    /// <summary>
    /// A missing list reads as empty.
    /// </summary>
    private static List<string> StringList(JsonNode? list) => list?.AsArray().Select(x => (string)x!).ToList() ?? [];

    /// <summary>Every Bind setting with its value kind and accessors.</summary>
    private static List<Field> Fields(BindSettingsSource a) =>
    [
        ListField("alwaysOnPatternIds", a.AlwaysOnPatternIds),
        ListField("defaultOnPatternIds", a.DefaultOnPatternIds),
        ListField("userOnPatternIds", a.UserOnPatternIds),
        ListField("userOffPatternIds", a.UserOffPatternIds),
        BooleanField("allowUserDefined", a.AllowUserDefined),
        TextField("defaultPackId", a.DefaultPackId),
        BooleanField("allowUpdateInMatter", a.AllowUpdateInMatter),
        BooleanField("allowCustomiseInMatter", a.AllowCustomiseInMatter),
        BooleanField("allowRegex", a.AllowRegex),
        TextField("defaultNumberingStyleId", a.DefaultNumberingStyleId),
        BooleanField("suggestionsEnabled", a.SuggestionsEnabled),
        IntegerField("redactListWidth", a.RedactListWidth),
    ];

    private static Field ListField(string name, StringSetting setting) => new(
        name,
        EffectiveSettingKind.List,
        setting.Key,
        () => setting.Tier,
        () => setting.HasExplicitValue
            ? new JsonArray(SuggestCoverage.Unalias(setting.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)).Select(x => (JsonNode?)x).ToArray())
            : null,
        v => setting.Value = string.Join(",", v!.AsArray().Select(x => (string)x!)),
        () => !setting.IsUserEditable,
        () => setting.HasExplicitValue);

    private static Field TextField(string name, StringSetting setting) => new(
        name,
        EffectiveSettingKind.Value,
        setting.Key,
        () => setting.Tier,
        () => setting.HasExplicitValue ? setting.Value : null,
        v => setting.Value = (string?)v ?? "",
        () => !setting.IsUserEditable,
        () => setting.HasExplicitValue);

    private static Field BooleanField(string name, BooleanSetting setting) => new(
        name,
        EffectiveSettingKind.Boolean,
        setting.Key,
        () => setting.Tier,
        () => (JsonNode?)setting.Value,
        v => setting.Value = v!.GetValue<bool>(),
        () => !setting.IsUserEditable,
        () => setting.Tier != default);

    private static Field IntegerField(string name, IntegerSetting setting) => new(
        name,
        EffectiveSettingKind.Value,
        setting.Key,
        () => setting.Tier,
        () => (JsonNode?)setting.Value,
        v => setting.Value = v!.GetValue<int>(),
        () => !setting.IsUserEditable,
        () => setting.Tier != default);

    /// <summary>The snapshot, when the own layer is editable.</summary>
    private CollectionSnapshot Writable()
    {
        var loaded = _store.Load();
        if (!loaded.IsEditable)
        {
            throw new BindQueryException("settingsReadOnly");
        }

        return loaded;
    }

    private static void ThrowIfFailed(CollectionSaveResult result)
    {
        if (result.Status == CollectionSaveStatus.ReadOnly)
        {
            throw new BindQueryException("settingsReadOnly");
        }

        if (result.Status == CollectionSaveStatus.Failed)
        {
            throw new BindQueryException("settingsSaveFailed");
        }
    }

    /// <summary>The admin-managed items of a list, admin ones tagged "admin".</summary>
    private static IEnumerable<JsonObject> ManagedItems(CollectionSnapshot loaded, string listName) =>
        loaded.Managed(listName).Select(i => i.Origin == ItemOrigin.Admin ? WithSource(i.Item, "admin") : i.Item.DeepClone().AsObject());

    /// <summary>The admin-managed and own items of a list.</summary>
    private IEnumerable<JsonObject> ManagedAndOwn(CollectionSnapshot loaded, string listName) =>
        ManagedItems(loaded, listName).Concat(OwnItems(loaded.Own, listName));

    /// <summary>The effective items of a list, tagged with their source.</summary>
    private IEnumerable<JsonObject> Catalogue(CollectionSnapshot loaded, string listName) =>
        loaded.Items(listName).Select(Attributed);

    private IEnumerable<JsonObject> OwnItems(CollectionContent own, string listName) =>
        own.Items[listName].Select(Owned);

    private static JsonObject WithSource(JsonObject item, string source)
    {
        var copy = item.DeepClone().AsObject();
        copy["source"] = source;
        return copy;
    }

    private static JsonNode ErrorItem(string kind, string id, string name, string key) => new JsonObject
    {
        ["kind"] = kind,
        ["id"] = id,
        ["name"] = name,
        ["key"] = key,
    };

    private static bool ContainsId(CollectionContent own, string listName, string? id) =>
        own.Items[listName].Any(x => (string?)x["id"] == id);

    /// <summary>
    /// Writes the item into the own layer: in place when <paramref name="replaceOwn"/> and the own layer holds its id,
    /// else under a fresh id. A name another item already uses (ignoring case) is refused.
    /// </summary>
    private JsonObject WriteCopy(CollectionSnapshot loaded, string listName, JsonObject item, bool replaceOwn)
    {
        var own = loaded.Own;
        var clone = item.DeepClone().AsObject();
        var id = (string?)clone["id"] ?? "";
        var inPlace = replaceOwn && ContainsId(own, listName, id);
        var name = (string?)clone["name"] ?? "";
        // An item only clashes with itself when saved in place, and only as its own-layer copy. An
        // admin item sharing the id still counts, so an own pack cannot take the name of the admin
        // pack it shadows. Names are compared ignoring case.
        if (ManagedAndOwn(loaded, listName).Any(x => (!inPlace || (string?)x["id"] != id || (string?)x["source"] != OwnName) && string.Equals((string?)x["name"], name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new BindQueryException("nameTaken", new Dictionary<string, object?> { ["name"] = name });
        }

        clone["id"] = inPlace ? id : NewId(loaded, listName);
        clone["source"] = OwnName;
        var items = own.Items[listName];
        var index = inPlace ? items.FindIndex(x => (string?)x["id"] == id) : -1;
        if (index >= 0)
        {
            // The stored item is a separate clone, so a caller changing the returned object does
            // not alter the saved layer.
            items[index] = clone.DeepClone().AsObject();
        }
        else
        {
            items.Add(clone.DeepClone().AsObject());
        }

        // A ReadOnly or Failed save throws here; any other status passes.
        ThrowIfFailed(_store.Save(own));
        return clone;
    }

    /// <summary>Fresh id <c>{source}-{infix}-{n}</c> past every listed and unreadable item's number.</summary>
    private string NewId(CollectionSnapshot loaded, string listName)
    {
        var prefix = $"{OwnName}-{AdminNames[listName]}-";
        // Listed ids and unreadable own ids both count, so a new id never equals one held by an
        // unreadable item. A suffix that is not a number counts as 0. For example, "user-pack-3"
        // and "user-pack-x" give "user-pack-4".
        var used = ManagedAndOwn(loaded, listName).Select(x => (string?)x["id"])
            .Concat(loaded.Own.ErrorItems.Select(e => e.Id))
            .OfType<string>()
            .Where(id => id.StartsWith(prefix, StringComparison.Ordinal))
            .Select(id => int.TryParse(id[prefix.Length..], out var n) ? n : 0);
        // With no id carrying the prefix, the first id ends in 1.
        return $"{prefix}{used.DefaultIfEmpty(0).Max() + 1}";
    }

    private static Task<object?> DefenseTask(Action action)
    {
        // The action runs before a task exists, so its exceptions are thrown from the handler
        // itself instead of as a faulted task.
        action();
        return Task.FromResult<object?>(null);
    }

    private static RulePackDto PackDto(JsonObject pack)
    {
        var copy = pack.DeepClone().AsObject();
        // Packs returned from an edit are always marked visible to the client.
        copy["visible"] = true;
        return copy.Deserialize<RulePackDto>(BindJson.Options)!;
    }

    private static RulePackImportResultDto OkPack(JsonObject pack) => new RulePackImportResultOkDto { RulePack = PackDto(pack) };

    private static RulePackImportResultDto NotOkPack(string path, string key) =>
        new RulePackImportResultNotOkDto { Errors = [new RulePackImportResultErrorDto { Path = path, Key = key }] };

    private JsonObject Owned(JsonObject item) => WithSource(item, OwnName);

    /// <summary>
    /// Every item is returned as a copy, so callers may stamp or edit it freely.
    /// </summary>
    private JsonObject Attributed(CollectionItem item) => item.Origin switch
    {
        ItemOrigin.Admin => WithSource(item.Item, "admin"),
        ItemOrigin.Own => WithSource(item.Item, OwnName),
        _ => item.Item.DeepClone().AsObject(),
    };

    /// <summary>A matter resolver without a session, for the settings-only router.</summary>
    private sealed class NoMatter : IMatterSessionResolver
    {
        public IMatterSession? Current => null;
    }

    /// <summary>One Bind setting: its name, value kind, registry key and accessors.</summary>
    private sealed record Field(
        string Name,
        EffectiveSettingKind Kind,
        string Key,
        Func<SettingTier> Tier,
        Func<JsonNode?> Read,
        Action<JsonNode?> Write,
        Func<bool> Locked,
        Func<bool> IsSet);
}
