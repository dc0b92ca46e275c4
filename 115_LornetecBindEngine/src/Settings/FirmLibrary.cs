namespace Lornetec.Bind.Engine.Settings;

using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Time;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Settings.Collections;
using Lornetec.Utilities.NetCore;

using log4net;

/// <summary>
/// The firm's library on this computer.
/// </summary>
/// <remarks>
/// <para>
/// The library's location holds <c>current.json</c>, which names the live version, and beside it
/// <c>versions/N</c>, each a <c>collection.json</c> with the <c>templates/*.docx</c> it refers to. A sync
/// reads the pointer, checks every document the version brings, and installs a copy on this computer,
/// so a matter resolves the last good version's files even while the library can't be reached.
/// </para>
/// <para>
/// A version is staged beside its folder and moved into place whole before <c>synced.json</c> names it,
/// so a crash between the two leaves a folder nothing names.
/// </para>
/// </remarks>
/// <param name="location">
/// The folder the library lives in.
/// </param>
/// <param name="root">
/// The folder the copy on this computer is kept in.
/// </param>
/// <param name="clock">
/// The clock behind the sync and the age the status shows.
/// </param>
/// <param name="check">
/// The render tier's template check; null when there is none, and then templates can't be checked.
/// </param>
public sealed class FirmLibrary(string location, string root, IClock clock, TemplateChecker? check)
{
private sealed record Synced(string Location, int Version, DateTimeOffset SyncedAt, int? Previous);

internal sealed record Library(string Collection, string? PublishedAt, IReadOnlyList<string> Withdrawn);

private sealed record Installed(Synced Synced, Library Library);

private sealed record VersionFiles(byte[]? Collection, IReadOnlyDictionary<string, byte[]> Templates);

private sealed class InvalidLibraryException(string message) : Exception(message);

public const string AdminName = "FirmLibrary";

/// <summary>How old the last good sync may be while the library is unreachable before the status says it may no longer be current.</summary>
public static readonly TimeSpan StaleAfter = TimeSpan.FromDays(7);

/// <summary>How often the library is synced.</summary>
public static readonly TimeSpan SettingsInterval = TimeSpan.FromHours(1);

internal const string CurrentFile = "current.json";
internal const string CollectionFile = "collection.json";
internal const string TemplatesFolder = "templates";
internal const string TemplateExtension = ".docx";
internal const string VersionsFolder = "versions";

private const long MaxCollectionBytes = 16L * 1024 * 1024;
internal const long MaxTemplateBytes = 50L * 1024 * 1024;

private static readonly ILog Log = LogManager.GetLogger(typeof(FirmLibrary));

private readonly Lock fetchGate = new();
private readonly Lock gate = new();
private Installed? loaded;
private bool reloaded;
private DateTimeOffset? lastAttempt;
private bool unreachable;
private LibraryDiagnosticDto? failure;
private LibraryDiagnosticDto? readFailure;
private readonly HashSet<string> warned = [];

/// <summary>Where the library lives, as the settings page shows it.</summary>
public string Location => location;

/// <summary>The collection the local copy holds, or "" when it holds none.</summary>
public string Collection() => Copy()?.Library.Collection ?? "";

public LibraryStatusDto Status()
{
    var copy = this.Copy();
    lock (this.gate)
    {
        List<LibraryDiagnosticDto> problems = [];
        var syncedAt = copy?.Synced.SyncedAt;

        // Stale needs both an unreachable library and an old or missing sync. For example, synced
        // 8 days ago and unreachable is stale, while 6 days ago is not, however long the library
        // stays down.
        if (this.unreachable && (syncedAt is null || clock.UtcNow - syncedAt > StaleAfter))
        {
            problems.Add(Diagnostic(LibraryDiagnosticKey.Stale));
        }

        if (this.readFailure is not null)
        {
            problems.Add(this.readFailure);
        }

        if (this.failure is not null)
        {
            problems.Add(this.failure);
        }

        return new()
        {
            Location = location,
            Version = copy?.Synced.Version,
            PublishedAt = copy?.Library.PublishedAt,
            LastSynced = syncedAt?.ToString("O", CultureInfo.InvariantCulture),
            Withdrawn = copy?.Library.Withdrawn ?? [],
            Diagnostics = problems,
        };
    }
}

/// <summary>
/// The note a pack gets from the local copy: whether the copy lists it as withdrawn, or lists the
/// same id and version with other content; null when neither.
/// </summary>
public Func<RulePack, RulePackLibraryNoteDto?> Notes(IReadOnlySet<string> held)
{
    var copy = this.Copy();

    if (copy is null)
    {
        return _ => null;
    }

    // The collection was stored after Parse removed withdrawn entries, so a withdrawn pack has no
    // entry here and is never also flagged as a clash.
    var packs = (JsonNode.Parse(copy.Library.Collection)!["rulePacks"] as JsonArray ??
    [])
        .OfType<JsonObject>()
        .ToList();

    return pack =>
    {
        if (pack.Source is not RulePackSource.Authored || held.Contains(pack.Id))
        {
            return null;
        }

        var withdrawn = copy.Library.Withdrawn.Contains($"{pack.Id}@{pack.Version}");

        var entry = packs.FirstOrDefault(i => (string?)i["id"] == pack.Id && (string?)i["version"] == pack.Version);
        var clash = entry is not null && !SamePack(entry, pack);

        if (clash)
        {
            lock (this.gate)
            {
                // The key carries the installed version, so each clash is logged once per version
                // rather than on every lookup.
                if (this.warned.Add($"{copy.Synced.Version}:{pack.Id}@{pack.Version}"))
                {
                    Log.Warn($"Firm library version {copy.Synced.Version} has {pack.Id}@{pack.Version}" +
                        " with other content than a matter's copy; the matter keeps its copy");
                }
            }
        }

        // Flags are null rather than false, so a note only carries the reasons that apply.
        return !withdrawn && !clash
            ? null
            : new()
            {
                Withdrawn = withdrawn ? true : null,
                Clash = clash ? true : null,
            };
    };
}

private static bool SamePack(JsonObject library, RulePack pack)
{
    try
    {
        return JsonNode.DeepEquals(
            Canonical(JsonSerializer.Deserialize<RulePack>(library, BindJson.Options)!),
            Canonical(pack));
    }
    catch (JsonException)
    {
        // A library entry that can't be read as a pack counts as different content.
        return false;
    }
}

internal static JsonObject Canonical(RulePack pack)
{
    // Compared without source, as nodes, whose object equality ignores the order the properties
    // were written in.
    var node = JsonSerializer.SerializeToNode(pack, BindJson.Options)!.AsObject();
    // The library's copy and a matter's copy differ in source, so leaving it in would make every
    // pack look like a clash.
    node.Remove("source");

    return node;
}

public static LibraryDiagnosticDto Diagnostic(LibraryDiagnosticKey key, int? version = null, string? detail = null) =>
    new()
    {
        Key = key,
        Version = version,
        Detail = detail,
    };

/// <summary>Syncs only if <paramref name="interval"/> has passed since the last attempt's start.</summary>
public void SyncIfDue(TimeSpan interval)
{
    lock (this.gate)
    {
        // The attempt time is taken under the gate, so two callers inside the interval can't both
        // start a sync. The task is not awaited; SyncAsync records its own failures.
        if (this.lastAttempt is { } last && clock.UtcNow - last < interval)
        {
            return;
        }

        this.lastAttempt = clock.UtcNow;
    }

    this.SyncAsync();
}

public Task<LibraryStatusDto> SyncAsync() => Task.Run(() =>
{
    // One sync at a time: the manual sync's post and the hourly Worker's job share this.
    lock (this.fetchGate)
    {
        lock (this.gate)
        {
            // A manual sync also resets the clock for the hourly one.
            this.lastAttempt = clock.UtcNow;
        }

        try
        {
            this.SyncOnce();
        }
        catch (Exception e)
        {
            // Anything not handled inside SyncOnce is reported as CouldNotSync with the
            // exception's message.
            Log.Error($"Firm library sync failed\n{FailureCause.Of(e)}");

            this.RecordFailure(Diagnostic(LibraryDiagnosticKey.CouldNotSync, detail:
                "The library could not be synced: " + e.Message));
        }
    }

    return this.Status();
});

private void SyncOnce()
{
    int version;

    try
    {
        // The pointer is capped at 64 KB (65536 bytes). A larger file is refused as invalid, not
        // treated as unreachable.
        var pointer = JsonNode.Parse(Encoding.UTF8.GetString(
            ReadLimited(new FileInfo(Path.Combine(location, CurrentFile)), 64 * 1024))) as JsonObject;

        if (pointer?["version"] is not JsonValue value || !value.TryGetValue<int>(out version))
        {
            throw new JsonException("no version");
        }
    }
    catch (Exception e) when (e is JsonException or InvalidLibraryException)
    {
        this.RecordFailure(Diagnostic(LibraryDiagnosticKey.Invalid, detail: "current.json: " + e.Message));

        return;
    }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
        this.RecordUnreachable(e);

        return;
    }

    lock (this.gate)
    {
        // Reading the pointer is enough to count as reachable, even if reading the version later
        // fails.
        this.unreachable = false;
    }

    var current = this.Copy();

    // An unchanged pointer needs nothing else read.
    if (current is not null && current.Synced.Version >= version)
    {
        // A pointer naming the installed version, or an older one, is not followed. Only the sync
        // time is renewed, so the installed copy stays in use and the status stops counting it as
        // stale.
        var resynced = current with { Synced = current.Synced with { SyncedAt = clock.UtcNow } };

        if (this.ApplyIfCurrent(version, () => this.WriteSynced(resynced.Synced)))
        {
            lock (this.gate)
            {
                this.loaded = resynced;
                this.failure = null;
            }
        }

        return;
    }

    VersionFiles? files;

    try
    {
        files = ReadVersion(Path.Combine(location, VersionsFolder, version.ToString(CultureInfo.InvariantCulture)));
    }
    catch (InvalidLibraryException e)
    {
        this.RecordFailure(Diagnostic(LibraryDiagnosticKey.Invalid, version, e.Message));

        return;
    }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
        this.RecordUnreachable(e);

        return;
    }

    if (files is null)
    {
        this.RecordFailure(Diagnostic(LibraryDiagnosticKey.Missing, version));

        return;
    }

    Dictionary<string, byte[]>? prepared = null;
    // CheckObjects runs only when Validate returns null, and Validate returns null only after
    // Parse has filled library. That is why library and prepared are never null past the check
    // below.
    var checks = Validate(files, version, out var library) ??
        this.CheckObjects(files, library!, version, out prepared);

    if (checks is not null)
    {
        this.RecordFailure(checks);

        return;
    }

    // Previous is the version being replaced, which Prune keeps beside the new one.
    var replacement = new Synced(
        location,
        version,
        clock.UtcNow,
        current?.Synced.Version);

    // Nothing is marked live until it is all there to read.
    if (!this.ApplyIfCurrent(version, () =>
        this.Install(files.Collection!, prepared!, replacement)))
    {
        // ApplyIfCurrent has already recorded the failure; the copy in memory stays the last good
        // one.
        return;
    }

    lock (this.gate)
    {
        this.loaded = new(replacement, library!);
        this.reloaded = true;
        this.failure = null;
        // The new copy is in memory, so an earlier failure to read the one on disk no longer
        // applies.
        this.readFailure = null;
    }

    Log.Info($"Firm library version {version} installed");
}

private void RecordUnreachable(Exception e)
{
    Log.Warn($"Firm library unreachable\n{FailureCause.Of(e)}");

    lock (this.gate)
    {
        this.unreachable = true;
    }
}

private void RecordFailure(LibraryDiagnosticDto failure)
{
    Log.Warn($"Firm library: {failure.Key} {failure.Version}; keeping the last good copy");

    lock (this.gate)
    {
        this.failure = failure;
    }
}

private bool ApplyIfCurrent(int version, Action apply)
{
    try
    {
        apply();

        return true;
    }
    catch (Exception e) when (e is IOException or UnauthorizedAccessException)
    {
        this.RecordFailure(Diagnostic(LibraryDiagnosticKey.CouldNotSync, version,
            "The copy on this computer could not be written: " + e.Message));

        return false;
    }
}

private static byte[] ReadLimited(FileInfo file, long limit)
{
    try
    {
        if (file.Length > limit)
        {
            // Shown in KB. For example, the 16 MiB collection cap reads "over 16384 KB" and the 50
            // MiB template cap reads "over 51200 KB".
            throw new InvalidLibraryException($"{file.Name} is over {limit / 1024} KB");
        }

        return File.ReadAllBytes(file.FullName);
    }
    catch (PathTooLongException e)
    {
        throw new InvalidLibraryException(e.Message);
    }
}

private static VersionFiles? ReadVersion(string folder)
{
    try
    {
        if (!new DirectoryInfo(folder).Exists)
        {
            return null;
        }

        var collection = new FileInfo(Path.Combine(folder, CollectionFile));
        // A linked collection.json is read as absent, so the version is refused with "no
        // collection.json".
        var bytes = collection.Exists && !IsLink(collection) ? ReadLimited(collection, MaxCollectionBytes) : null;

        // Keyed case-insensitively so sha256 + ".docx" finds the file whatever case the hex is
        // written in.
        var templates = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        var library = new DirectoryInfo(Path.Combine(folder, TemplatesFolder));
        if (library.Exists && !IsLink(library))
        {
            var offered = library.EnumerateFiles()
                .Where(f => !IsLink(f) && string.Equals(f.Extension, TemplateExtension, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // The count is checked before any template is read.
            if (offered.Count > 500)
            {
                throw new InvalidLibraryException($"over {500} templates");
            }

            foreach (var file in offered)
            {
                templates[file.Name] = ReadLimited(file, MaxTemplateBytes);
            }
        }

        return new(bytes, templates);
    }
    catch (PathTooLongException e)
    {
        throw new InvalidLibraryException(e.Message);
    }
}

private static bool IsLink(FileSystemInfo entry) =>
    entry.Attributes.HasFlag(FileAttributes.ReparsePoint);

/// <summary>One refusal for the version's documents, or null when every one is as listed.</summary>
private static LibraryDiagnosticDto? Validate(VersionFiles files, int version, out Library? library)
{
    library = null;

    // Every .docx in the folder must be named by its own hash, including ones no pack refers to. A
    // stray mismatching file refuses the whole version.
    foreach (var (name, bytes) in files.Templates)
    {
        if (!string.Equals(Sha256Hex.Of(bytes), Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
        {
            return Diagnostic(LibraryDiagnosticKey.Mismatch, version, name);
        }
    }

    if (files.Collection is null)
    {
        return Diagnostic(LibraryDiagnosticKey.Invalid, version, "no collection.json");
    }

    var problem = Parse(Encoding.UTF8.GetString(files.Collection), out library);
    if (problem is not null)
    {
        return Diagnostic(LibraryDiagnosticKey.Invalid, version, problem);
    }

    // A pack whose document has no sha256 is refused the same way as one whose file is absent. Its
    // detail reads "no sha256.docx".
    var missing = TemplateRefs(library!)
        .Where(r => r.Sha256 is null || !files.Templates.ContainsKey(r.Sha256 + TemplateExtension))
        .Select(r => $"{r.Id}: {r.Sha256 ?? "no sha256"}{TemplateExtension}")
        .FirstOrDefault();

    return missing is null
        ? null
        : Diagnostic(LibraryDiagnosticKey.MissingTemplate, version, missing);
}

/// <summary>
/// Reads a collection file into the library it lists, without the entries it withdraws.
/// Returns null on success, or what was wrong.
/// </summary>
internal static string? Parse(string json, out Library? library)
{
    library = null;

    // JsonNode.Parse below relies on this check having passed.
    var parsed = CollectionContent.Parse(BindSettingsStorage.Format, json);
    if (parsed.State != CollectionState.Valid)
    {
        return parsed.Problem;
    }

    var node = JsonNode.Parse(json)!.AsObject();

    string? published = null;
    if (node["publishedAt"] is { } date)
    {
        if (date.GetValueKind() != JsonValueKind.String)
        {
            return "publishedAt is not a string";
        }

        published = date.GetValue<string>();
    }

    var withdrawn = new List<string>();
    if (node["withdrawn"] is { } groom)
    {
        if (groom is not JsonArray list || list.Any(w => w is null || w.GetValueKind() != JsonValueKind.String))
        {
            return "withdrawn is not a list of id@version strings";
        }

        withdrawn.AddRange(list.Select(w => w!.GetValue<string>()));
    }

    foreach (var kind in BindSettingsStorage.Kinds)
    {
        if (node[kind] is JsonArray items)
        {
            // Materialised first because removing from the array while enumerating it would throw.
            foreach (var item in items.OfType<JsonObject>().Where(i => withdrawn.Contains($"{i["id"]}@{i["version"]}")).ToList())
            {
                items.Remove(item);
            }
        }
    }

    var packs = node["rulePacks"] as JsonArray ?? [];
    foreach (var pack in packs.OfType<JsonObject>())
    {
        // Library packs are kept without customisedFrom.
        pack.Remove("customisedFrom");
    }

    library = new(node.ToJsonString(), published, withdrawn);

    return null;
}

/// <summary>The templates the library's rule packs name: each pack's id, its document's hash, and its paper.</summary>
internal static IEnumerable<(string Id, string? Sha256, PaperSize Paper)> TemplateRefs(Library library)
{
    foreach (var pack in JsonNode.Parse(library.Collection)!["rulePacks"] as JsonArray ?? [])
    {
        if (pack is not JsonObject item || item[TemplatesFolder] is not JsonObject templates ||
            templates["document"] is not { } document)
        {
            continue;
        }

        var sha256 = document is JsonObject entry &&
            entry["sha256"] is JsonValue hex && hex.TryGetValue<string>(out var value)
                ? value
                : null;
        var id = item["id"] is JsonValue name && name.TryGetValue<string>(out var named) ? named : null;

        yield return (id!, sha256, FrontMatterPaper.Of(FirmLibrary.TemplatePaper(item)));
    }
}

private static PaperPolicySize TemplatePaper(JsonObject pack)
{
    try
    {
        // A pack without a paper size, or with one that won't deserialise, is checked at the
        // default.
        return pack["paper"]?["size"] is { } size
            ? JsonSerializer.Deserialize<PaperPolicySize>(size, BindJson.Options)
            : default;
    }
    catch (Exception e) when (e is JsonException or InvalidOperationException)
    {
        return default;
    }
}

/// <summary>Every template the library names, checked with the paper it names them at.</summary>
private LibraryDiagnosticDto? CheckObjects(VersionFiles files, Library library, int version, out Dictionary<string, byte[]> prepared)
{
    prepared = new(StringComparer.OrdinalIgnoreCase);

    foreach (var (id, sha256, paper) in FirmLibrary.TemplateRefs(library))
    {
        var name = sha256 + TemplateExtension;
        CheckedTemplate checked_;

        try
        {
            // CancellationToken.None keeps a started sync checking to the end. With no template
            // check this throws, and the version is refused as CouldNotCheck.
            checked_ = this.Validate(files.Templates[name], paper, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            Log.Warn($"Firm library version {version}: {id}'s template {sha256} could not be checked\n{FailureCause.Of(e)}");

            return Diagnostic(LibraryDiagnosticKey.CouldNotCheck, version, "couldn't check templates on this computer: " + e.Message);
        }

        if (!checked_.Check.Accepted)
        {
            return Diagnostic(LibraryDiagnosticKey.Unprocessable, version,
                $"{id}: {name}: {Describe(checked_.Check.Refused)}");
        }

        // Warnings coded "removed" are not logged.
        foreach (var warning in checked_.Check.Warnings.Where(w => w.Code != "removed"))
        {
            Log.Info($"Firm library version {version}: {id}'s template {sha256}: {warning.Code} in {warning.Part}");
        }

        // The stored copy the check returns is what gets installed, not the library's bytes. The
        // file name stays the library's hash, so templates.json, not the name, vouches for the
        // installed content.
        prepared[name] = checked_.Stored;
    }

    return null;
}

/// <summary>The stored copy for a document and a paper size, or null when nothing there has checked it.</summary>
public async Task<CheckedTemplate?> TemplateAsync(string sha256, PaperPolicySize paper, CancellationToken ct)
{
    var copy = this.Copy();

    if (copy is null || !Sha256Hex.IsValid(sha256))
    {
        return null;
    }

    var folder = this.VersionFolder(copy.Synced.Version);
    var name = sha256 + TemplateExtension;

    var file = Path.Combine(folder, TemplatesFolder, name);

    if (!File.Exists(file))
    {
        return null;
    }

    var bytes = await File.ReadAllBytesAsync(file, ct).ConfigureAwait(false);

    // templates.json holds the hash of each template as install wrote it.
    var seals = Path.Combine(folder, "templates.json");
    var sealed_ = File.Exists(seals)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(await File.ReadAllBytesAsync(seals, ct).ConfigureAwait(false))
            ?? new Dictionary<string, string>()
        : new Dictionary<string, string>();

    // A missing templates.json, or one without this name, also lands here and reports the template
    // as unreadable.
    if (sealed_.GetValueOrDefault(name) != Sha256Hex.Of(bytes))
    {
        // The file changed since install wrote it.
        return new CheckedTemplate(new TemplateCheck(
            [new TemplateIssue("unreadable", name, "not the copy install wrote")],
            []), null);
    }

    return await this.Validate(bytes, FrontMatterPaper.Of(paper), ct).ConfigureAwait(false);
}

private Task<CheckedTemplate> Validate(byte[] bytes, PaperSize paper, CancellationToken ct) =>
    check?.Invoke(bytes, paper, ct)
        ?? throw new InvalidOperationException("Word templates can't be checked without the workers");

internal static string Describe(IEnumerable<TemplateIssue> issues) =>
    string.Join("; ", issues.Select(i => $"{i.Code} in {i.Part} ({i.Detail})"));

private void Install(byte[] collection, IReadOnlyDictionary<string, byte[]> templates, Synced synced)
{
    // Written under a staging folder first and moved into place whole, and only then named by
    // synced.json, so a reader never sees a half-written version.
    var staging = Path.Combine(root, "staging");
    // Whatever an interrupted install left in staging is cleared first.
    if (Directory.Exists(staging))
    {
        Directory.Delete(staging, recursive: true);
    }

    // A fresh name per attempt, so a leftover that couldn't be cleared is never reused.
    var stage = Path.Combine(staging, $"{synced.Version}.{Guid.NewGuid():N}");
    Directory.CreateDirectory(Path.Combine(stage, TemplatesFolder));

    File.WriteAllBytes(Path.Combine(stage, CollectionFile), collection);

    foreach (var (name, bytes) in templates)
    {
        File.WriteAllBytes(Path.Combine(stage, TemplatesFolder, name), bytes);
    }

    File.WriteAllText(Path.Combine(stage, "templates.json"), JsonSerializer.Serialize(
        templates.ToDictionary(t => t.Key, t => Sha256Hex.Of(t.Value), StringComparer.OrdinalIgnoreCase)));

    var target = this.VersionFolder(synced.Version);
    if (Directory.Exists(target))
    {
        Directory.Delete(target, recursive: true);
    }

    Directory.CreateDirectory(Path.GetDirectoryName(target)!);
    Directory.Move(stage, target);

    // synced.json is written only after the move, then older versions are pruned. A failure to
    // prune one folder doesn't fail the install.
    this.WriteSynced(synced);
    this.Prune(synced);
}

private string VersionFolder(int version) =>
    Path.Combine(root, VersionsFolder, version.ToString(CultureInfo.InvariantCulture));

private void WriteSynced(Synced synced) => AtomicFile.WriteAllText(
    Path.Combine(root, "synced.json"),
    JsonSerializer.Serialize(synced, BindJson.Options));

private void Prune(Synced keep)
{
    foreach (var folder in Directory.EnumerateDirectories(Path.Combine(root, VersionsFolder)))
    {
        var version = Path.GetFileName(folder);
        // Folder names are compared as invariant strings, so any folder that isn't the kept
        // version or its previous one is deleted, numeric or not.
        if (version == keep.Version.ToString(CultureInfo.InvariantCulture) ||
            version == keep.Previous?.ToString(CultureInfo.InvariantCulture))
        {
            continue;
        }

        try
        {
            Directory.Delete(folder, recursive: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"Firm library version {version} not pruned\n{FailureCause.Of(e)}");
        }
    }
}

/// <summary>
/// The installed copy, read from disk once and then kept in memory; none when the copy on disk was
/// synced from another location.
/// </summary>
private Installed? Copy()
{
    lock (this.gate)
    {
        // Once loaded, memory is authoritative and disk is never read again.
        if (this.reloaded)
        {
            return this.loaded;
        }
    }

    Installed? live = null;
    LibraryDiagnosticDto? error = null;

    try
    {
        var file = Path.Combine(root, "synced.json");
        var synced = File.Exists(file)
            ? JsonSerializer.Deserialize<Synced>(AtomicFile.ReadAllText(file), BindJson.Options)
            : null;

        // A copy synced from another location gives no copy and no error.
        if (synced is not null && string.Equals(Doc(synced.Location), Doc(location), StringComparison.OrdinalIgnoreCase))
        {
            var problem = Parse(File.ReadAllText(Path.Combine(this.VersionFolder(synced.Version), CollectionFile)), out var library);
            live = problem is null ? new(synced, library!) : throw new InvalidDataException(problem);
        }
    }
    catch (Exception e)
    {
        Log.Warn($"Firm library local copy unreadable\n{FailureCause.Of(e)}");

        error = Diagnostic(LibraryDiagnosticKey.CouldNotRead, detail:
            "The copy on this computer could not be read: " + e.Message);
    }

    lock (this.gate)
    {
        // A sync may have installed while this read was under way; its result is kept over what
        // was read from disk.
        if (!this.reloaded)
        {
            this.loaded = live;
            this.readFailure = error;
            this.reloaded = true;
        }

        return this.loaded;
    }
}

/// <summary>The form a location is compared in.</summary>
private static string Doc(string value)
{
    try
    {
        value = Path.GetFullPath(value);
    }
    catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException)
    {
        // A URL isn't a path; compare it as written (minus a trailing slash)
    }

    // A trailing slash is dropped, so a location written with or without one compares equal.
    return value.TrimEnd('\\', '/');
}
}
