/*
 * Keeps a shared firm library in a folder: numbered version folders, each holding a collection
 * file and its checked Word templates, plus a pointer to the current version and a publish
 * history. HistoryAsync reads the pointer and history and can load the current version into the
 * admin's editor workspace, recording which version that was. PublishAsync takes a lock file on
 * the folder and, under the same in-process guard, turns the editor's content or an earlier
 * version into the next version. That publish validates the collection, checks each referenced
 * template through the checker, stamps fonts, fields and cover pages onto rule packs, and writes
 * everything through a staging folder. Publishing is refused unless the version last loaded is
 * still the current one, so the history call has to load before a publish can succeed.
 */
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
using log4net;
using Lornetec.Utilities.NetCore;

namespace Lornetec.Bind.Engine.Settings;

/// <summary>Publishes the firm's library.</summary>
public sealed class LibraryPublisher
{
    /// <summary>
    /// Named in the refusal detail when taking the lock fails on an I/O or access error.
    /// </summary>
    public const string LockFile = "publish.lock";

    /// <summary>
    /// Layout under the root: current.json and history.json at the top, and
    /// versions/&lt;n&gt;/collection.json with versions/&lt;n&gt;/templates/&lt;sha&gt;.docx for
    /// each version.
    /// </summary>
    private const string CurrentFile = "current.json";
    private const string HistoryFile = "history.json";
    private const string CollectionFile = "collection.json";
    private const string VersionsFolder = "versions";
    private const string TemplatesFolder = "templates";

    private static readonly ILog Log = LogManager.GetLogger(typeof(LibraryPublisher));

    /// <summary>
    /// Serialises history reads, publishes and reads of Editor within this process; TemplateAsync
    /// does not take it.
    /// </summary>
    private readonly Lock Guard = new();
    private readonly string Root;
    private readonly BindSettingsStore Workspace;
    private readonly IClock Clock;
    private readonly TemplateChecker? CheckTemplate;
    /// <summary>
    /// Copied with a fresh TakenAt for each lock taken; its By is recorded on each history entry
    /// this instance writes.
    /// </summary>
    private readonly PublishLockDto Owner;
    private readonly CoverFiles? Covers;
    /// <summary>
    /// The version last loaded into the editor, or null when nothing was loaded or an empty library
    /// was. Publish compares it with the pointer on disk.
    /// </summary>
    private int? Loaded;
    private bool Saved;

    /// <param name="check">Checks a template's bytes. Null when the workers aren't up, in which
    /// case there can't be a publish.</param>
    /// <param name="covers">The locally held cover files; a template no version holds is taken
    /// from them.</param>
    public LibraryPublisher(string location, BindSettingsStore workspace, IClock clock,
        TemplateChecker? check, PublishLockDto owner, CoverFiles? covers = null)
    {
        this.Root = location;
        this.Workspace = workspace;
        this.Clock = clock;
        this.CheckTemplate = check;
        this.Owner = owner;
        this.Covers = covers;
    }

    /// <summary>Where the library lives.</summary>
    public string Location => this.Root;

    /// <summary>What's loaded into the editor — the version, and that it's still what the disk
    /// holds — read together.</summary>
    internal (int? Version, bool Saved) Editor
    {
        // Both fields are read under the guard so the pair never mixes values from before and
        // after a load or publish.
        get { lock (this.Guard) { return (this.Loaded, this.Saved); } }
    }

    /// <summary>The library's history — versions, who published them and when, and what was
    /// loaded.
    /// 
    /// The current version is loaded into the editor when <paramref name="load"/> asks for it,
    /// or once when nothing has been loaded yet.</summary>
    public Task<LibraryHistoryDto> HistoryAsync(SettingsLibraryHistoryRequestLoad? load) => Task.Run(() =>
    {
        // The lock spans the whole read and load, so a publish on this instance can't change the
        // pointer between reading it and recording it as loaded.
        lock (this.Guard)
        {
            try
            {
                // DirectoryNotFoundException is an IOException, so a missing root ends in the
                // Unreadable result below rather than a faulted task.
                if (!Directory.Exists(this.Root))
                    throw new DirectoryNotFoundException($"{this.Root} isn't there or can't be reached");

                // Null when the root has no current.json, which is how an empty library reads.
                var current = this.CurrentVersion();

                if (load is SettingsLibraryHistoryRequestLoad.Current
                    || (load is SettingsLibraryHistoryRequestLoad.Never && !this.Saved))
                {
                    // An empty library loads an empty object into the editor; a current version
                    // whose collection file is missing is treated as bad data, not as empty.
                    var workBook = current is null ? new JsonObject() : (this.ReadVersion(current.Value)
                        ?? throw new InvalidDataException($"version {current.Value} has no {CollectionFile}"));

                    // Loaded and Saved change only after the workspace accepted the replacement,
                    // so a failed load leaves the previous record intact.
                    if (!this.Workspace.ReplaceOwn(workBook))
                        throw new IOException("the editor's content could not be replaced");

                    this.Loaded = current;
                    this.Saved = true;
                }

                // The newest version, read or not: what the next one is numbered after
                this.Versions(out var newestOnDisk);
                // Next follows the higher of the current version and the highest numbered folder:
                // current 3 with a folder 5 on disk gives 6.
                return new LibraryHistoryDto
                {
                    Location = this.Root,
                    Current = current,
                    Loaded = this.Loaded,
                    Next = Next(current, newestOnDisk),
                    History = this.History(current),
                };
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or InvalidDataException)
            {
                // The failure result keeps Loaded so the editor still knows what it holds, but
                // Current and Next are left unset.
                Log.Warn($"Firm library unreadable for the admin editor\n{FailureCause.Of(e)}");
                return new LibraryHistoryDto
                {
                    Location = this.Root,
                    Loaded = this.Loaded,
                    History = Array.Empty<LibraryHistoryEntryDto>(),
                    Unreadable = e.Message,
                };
            }
        }
    });

    /// <summary>Promotes <paramref name="request"/> to the next version.</summary>
    public Task<LibraryPublishResultDto> PublishAsync(LibraryPublishRequest request) => Task.Run(() =>
    {
        // A blank note is refused before the lock or any file is touched.
        if (string.IsNullOrWhiteSpace(request.Note))
            return Refusal(LibraryPublishResultRefused.NoteRequired);

        lock (this.Guard)
        {
            PublishLock? lockFile;

            try
            {
                // A null BreakLock counts as false. When the lock is busy, stale carries the
                // existing holder, which goes back with the LockBusy refusal.
                lockFile = PublishLock.Take(this.Root, this.Owner with { TakenAt = this.Now() },
                    request.BreakLock ?? false, out var stale);
                if (lockFile == null) return Refusal(LibraryPublishResultRefused.LockBusy, null, null, stale);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // Only I/O and access failures become LibraryUnreachable; other exceptions from
                // taking the lock fault the task.
                return Refusal(LibraryPublishResultRefused.LibraryUnreachable, $"{LockFile}: {e.Message}");
            }

            // The lock object is disposed once Publish returns a result or throws.
            using (lockFile)
                return this.Publish(request);
        }
    });

    /// <summary>The bytes a template is stored as once checked, or null where no version or
    /// cover holds it or it can't be checked.</summary>
    public async Task<byte[]?> TemplateAsync(string sha, PaperSize paper, CancellationToken ct)
    {
        // Runs without the guard or the lock. Folder names are parsed with NumberStyles.None, so
        // signs, spaces and staging folders like 4.tmp-… become -1 and are dropped.
        var folder = Path.Combine(this.Root, VersionsFolder);
        var versions = Directory.Exists(folder)
            ? Directory.EnumerateDirectories(folder)
                .Select(d => int.TryParse(Path.GetFileName(d), NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? v : -1)
                .Where(v => v >= 0)
                .ToList()
            : new List<int>();

        var bytes = this.TemplateBytes(sha, versions);
        // Null when no version or cover holds the sha, or when there is no checker to run.
        if (bytes is null || this.CheckTemplate is null) return null;

        // The caller gets the checker's Stored bytes, not the raw bytes read from disk.
        return (await this.CheckTemplate(bytes, paper, ct).ConfigureAwait(false)).Stored;
    }

    /// <summary>The publish itself, with the location lock held and the guard taken.</summary>
    private LibraryPublishResultDto Publish(LibraryPublishRequest request)
    {
        // Publish runs with both the guard and the lock held, so everything it reads stays as it
        // is until it writes.
        int? current;
        Dictionary<int, JsonObject> versions;
        int newestOnDisk;
        List<LibraryHistoryEntryDto> history;

        try
        {
            current = this.CurrentVersion();
            versions = this.Versions(out newestOnDisk);
            history = this.ReadHistory();
        }
        catch (JsonException e)
        {
            // Unparseable JSON, including a pointer without a version and a bad history file,
            // refuses as Invalid; I/O and access failures refuse as LibraryUnreachable.
            return Refusal(LibraryPublishResultRefused.Invalid, e.Message);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return Refusal(LibraryPublishResultRefused.LibraryUnreachable, e.Message);
        }

        // Refuses when the pointer has moved since the editor loaded: loaded 4 but current 5
        // refuses with detail "v5". Null against null, an empty library never loaded over, goes
        // ahead.
        if (current != this.Loaded)
            return Refusal(LibraryPublishResultRefused.OutOfDate, version: current);

        JsonObject work;

        if (request.RollbackOf is { } roll)
        {
            if (!versions.TryGetValue(roll, out var rolled))
                return Refusal(LibraryPublishResultRefused.NoSuchVersion, version: roll);
            // A deep clone, so stamping below can't alter the parsed version that later steps
            // compare against. A version whose folder is missing or unreadable refuses as
            // NoSuchVersion.
            work = (JsonObject)rolled.DeepClone();
        }
        else
        {
            work = this.Workspace.OwnContent();
        }

        // What's withdrawn next is the library's own record — from the newest version up to the
        // current one that reads — not whatever the admin's editor holds.
        if (this.Loaded is int loaded)
        {
            // Takes the withdrawals from the highest readable version at or below Loaded: with
            // Loaded 5 unreadable and 4 readable, 4's list is used. If none reads, the publish is
            // refused.
            var upTo = versions.Where(v => v.Key <= loaded).OrderByDescending(v => v.Key).Select(v => v.Value)
                .FirstOrDefault();
            if (upTo is null)
                return Refusal(LibraryPublishResultRefused.Invalid,
                    $"no version up to v{loaded} reads, so its withdrawals aren't known");
            work["withdrawn"] = upTo["withdrawn"]?.DeepClone();
        }
        else
        {
            // A JSON null here is skipped by Compose, so a library never loaded over publishes no
            // withdrawn list.
            work["withdrawn"] = null;
        }

        // An item keeps the version it had where it's unchanged; a changed one gets the next.
        StampVersions(work, versions.OrderBy(v => v.Key).Select(v => v.Value).ToList());

        // Loaded equals the current version here, as the check above ensured.
        int next = Next(this.Loaded, newestOnDisk);

        var published = new JsonObject
        {
            ["version"] = 1,
            ["publishedAt"] = this.Now(),
            ["note"] = request.Note.Trim(),
        };

        // Called twice: once to validate, then again after stamping. Each call overwrites every
        // kind on the same object, and a kind missing from the work becomes an empty array.
        string Compose()
        {
            foreach (var kind in BindSettingsStorage.Kinds)
                published[kind] = work[kind]?.DeepClone() ?? new JsonArray();
            if (work["withdrawn"] is { } withdrawn)
                published["withdrawn"] = withdrawn.DeepClone();
            return published.ToJsonString();
        }

        var collection = Compose();
        // The collection is validated before any template is sent to the checker, so an invalid
        // collection never reaches the workers.
        var problem = ValidateCheckable(collection);
        if (problem is not null)
            return Refusal(LibraryPublishResultRefused.Invalid, problem);

        // Template bytes are keyed by file name ignoring case, and that key is what marks a sha as
        // already checked; the stamps are keyed by the exact sha.
        var normals = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        var fields = new Dictionary<string, JsonNode>(StringComparer.Ordinal);
        var fonts = new Dictionary<string, JsonNode>(StringComparer.Ordinal);
        var covers = new Dictionary<string, JsonNode>(StringComparer.Ordinal);

        // What a template stamps — its sha and its paper — comes from the collection being
        // promoted, and each template is checked before it's taken on.
        foreach (var (by, sha, paper) in FirmLibrary.TemplateRefs(new FirmLibrary.Library(collection, null, Array.Empty<string>())))
        {
            // A null sha gives the file name ".docx" and no bytes, so it refuses as
            // UnknownTemplate naming "no sha256".
            var file = sha + ".docx";
            if (normals.ContainsKey(file)) continue; // already checked

            var bytes = sha is null ? null : this.TemplateBytes(sha, versions.Keys);
            if (bytes is null)
                return Refusal(LibraryPublishResultRefused.UnknownTemplate,
                    $"{by}: {sha ?? "no sha256"}.docx");

            CheckedTemplate check;
            try
            {
                // The check is awaited synchronously because a lock statement can't contain an
                // await. Any failure, including the missing checker, refuses as
                // CheckerUnavailable.
                check = (this.CheckTemplate?.Invoke(bytes, paper, CancellationToken.None)
                    ?? throw new InvalidOperationException("Word templates can't be checked without the workers"))
                    .GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Log.Warn($"Firm library publish: {by}'s template {sha} could not be checked\n" +
                    $"{FailureCause.Of(e)}");
                return Refusal(LibraryPublishResultRefused.CheckerUnavailable, e.Message);
            }

            if (!check.Check.Accepted)
                return Refusal(LibraryPublishResultRefused.TemplateRefused,
                    $"{by}: {file}: {FirmLibrary.Describe(check.Check.Refused)}");

            normals[file] = bytes;
            // Each reported field id is converted by CoverFiles.FieldOf and serialised with the
            // engine's JSON options.
            fields[sha!] = new JsonArray(check.Check.Fields.Select(id => JsonSerializer.SerializeToNode(CoverFiles.FieldOf(id), BindJson.Options)).ToArray());
            if (check.Check.CoverPages is { } coverPages)
                covers[sha!] = coverPages;

            // Where the worker reported no Normal font, what an earlier version measured stands.
            var font = check.Check.Normal is { } normal
                ? MeasuredFont(normal)
                : StampedNormalFont(sha!, versions.OrderBy(v => v.Key).Select(v => v.Value));
            if (font is not null) fonts[sha!] = font;
            else return Refusal(LibraryPublishResultRefused.CheckerUnavailable,
                $"{by}: {file}: its Normal font isn't installed on this computer ({string.Join(", ", check.Check.Warnings.Where(w => w.Code == "missingFont").Select(w => w.Detail))})");
        }

        // The stamps go onto the work, so the stored collection and the editor reload below both
        // carry them.
        StampDocuments(work, "normal", fonts);
        StampDocuments(work, "fields", fields);
        StampDocuments(work, "coverPages", covers);

        // Composed again so the stored collection includes the stamps; the validation above ran on
        // the unstamped copy.
        collection = Compose();
        var version = next;
        var versionInfo = new LibraryHistoryEntryDto
        {
            Version = version,
            PublishedAt = (string)published["publishedAt"]!,
            By = this.Owner.By,
            Note = request.Note.Trim(),
            RollbackOf = request.RollbackOf,
        };

        var stored = this.StoreVersion(version, collection, normals,
            [.. history.Where(e => e.Version <= current.GetValueOrDefault()), versionInfo]);
        // On any write refusal Loaded stays as it was, so the editor's record still matches the
        // pointer if it wasn't rewritten.
        if (stored is not null) return stored;

        // Loaded moves only once the pointer names the new version, so the next publish from this
        // editor isn't refused as out of date.
        this.Loaded = version;
        Log.Info($"Firm library version {version} published{(request.RollbackOf is { } rolledBack ? $" (roll back to {rolledBack})" : "")}");

        // The version is already current by now, so failing to reload the editor is only logged,
        // not refused.
        if (!this.Workspace.ReplaceOwn(work))
            Log.Warn($"Firm library version {version} published but not loaded into the editor");

        return new LibraryPublishResultDto { Version = version };
    }

    #region Useful Functions

    /// <summary>The collection read the way the library's going to read it: through
    /// <see cref="CollectionContent"/>, naming the first error — or the shape it isn't.</summary>
    private static string? ValidateCheckable(string collection)
    {
        // Parsed with the admin format. Anything but Valid returns the parser's problem; otherwise
        // the first error item, and finally FirmLibrary's own check, whose null means no problem.
        var parsed = CollectionContent.Parse(BindSettingsStorage.Format.ForAdmin(), collection);

        if (parsed.State != CollectionState.Valid)
            return parsed.Problem;

        // A load warning means the file skipped part of a list or left an unknown kind in it,
        // which would be published to the versions as already fine.
        if (parsed.Collection.ErrorItems is { Count: > 0 } errors)
        {
            var bad = errors[0];
            return $"{bad.List} {bad.Id ?? bad.Name}: {bad.Error}";
        }

        return FirmLibrary.Parse(collection, out _);
    }

    /// <summary>Writes each rule pack's document template its entry in <paramref name="bySha"/>,
    /// under <paramref name="slot"/>.</summary>
    private static void StampDocuments(JsonObject work, string slot, IReadOnlyDictionary<string, JsonNode> bySha)
    {
        // Only rule packs with a document template whose string sha256 has an entry are changed;
        // every other pack and document is left as it is.
        var packs = work["rulePacks"] as JsonArray ?? new JsonArray();
        foreach (var pack in packs.OfType<JsonObject>())
        {
            if (pack["templates"]?["document"] is JsonObject document)
            {
                var sha = ShaOf(document);
                if (sha != null && bySha.TryGetValue(sha, out var item))
                    document[slot] = item.DeepClone();
            }
        }
    }

    /// <summary>
    /// A sha256 that is missing or isn't a string gives null, so that document gets no stamp.
    /// </summary>
    private static string? ShaOf(JsonObject document) =>
        document["sha256"] is JsonValue value && value.TryGetValue<string>(out var sha) ? sha : null;

    /// <summary>
    /// Stored as the point size and the list of widths, the shape StampedNormalFont later copies
    /// back.
    /// </summary>
    private static JsonNode MeasuredFont(TemplateNormalFont font) => new JsonObject
    {
        ["sizePt"] = font.SizePt,
        ["widths"] = new JsonArray(font.Widths.Select(w => (JsonNode)w).ToArray()),
    };

    /// <summary>The Normal font the newest version stamped on a document with this sha.</summary>
    private static JsonNode? StampedNormalFont(string sha, IEnumerable<JsonObject> versions) =>
        versions.Reverse()
            .SelectMany(v => (v["rulePacks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            .Select(p => p["templates"]?["document"] as JsonObject)
            .FirstOrDefault(d => d != null && ShaOf(d) == sha && d["normal"] is JsonObject)?["normal"]?.DeepClone();

    /// <summary>Gives each versioned item the version of the last published copy it equals, or
    /// one past the highest its id has had.</summary>
    private static void StampVersions(JsonObject work, IReadOnlyList<JsonObject> versions)
    {
        // Only items carrying a version key are stamped. For id "a" stamped "2" in one version and
        // "3" in a later one, an item equal to the "2" copy keeps "2"; one equal to neither gets
        // "4". An unparseable version counts as 0.
        foreach (var kind in BindSettingsStorage.Kinds)
        {
            var items = work[kind] as JsonArray ?? new JsonArray();
            foreach (var item in items.OfType<JsonObject>().Where(i => i.ContainsKey("version")))
            {
                var id = (string?)item["id"];
                var same = versions
                    .SelectMany(v => (v[kind] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                    .Where(i => (string?)i["id"] == id)
                    .ToList();
                var match = same.LastOrDefault(i => JsonNode.DeepEquals(Unversioned(i), Unversioned(item)));
                item["version"] = match != null
                    ? VersionOf(match)
                    : (same.Select(i => int.TryParse(VersionOf(i), NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0)
                        .DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>An item without what publishing stamps on it.</summary>
    private static JsonObject Unversioned(JsonObject item)
    {
        // Strips version, source and the document's normal and fields, so a restamp or fresh font
        // measurement alone doesn't count as a change.
        var copy = item.DeepClone().AsObject();
        copy.Remove("version");
        copy.Remove("source");
        if (copy["templates"]?["document"] is JsonObject document)
        {
            document.Remove("normal");
            document.Remove("fields");
        }
        return copy;
    }

    /// <summary>
    /// Only a string version is read; a number or missing value gives null.
    /// </summary>
    private static string? VersionOf(JsonObject item) =>
        item["version"] is JsonValue value && value.TryGetValue<string>(out var version) ? version : null;

    /// <summary>
    /// A missing pointer means no current version; one that parses without an integer version
    /// throws JsonException, which callers treat as unreadable or invalid.
    /// </summary>
    private int? CurrentVersion()
    {
        var path = Path.Combine(this.Root, CurrentFile);
        if (!File.Exists(path)) return null;

        if (JsonNode.Parse(AtomicFile.ReadAllText(path)) is JsonObject pointer
            && pointer["version"] is JsonValue value && value.TryGetValue<int>(out var version))
            return version;

        throw new JsonException($"{CurrentFile} has no version");
    }

    /// <summary>
    /// The higher of the two plus one; an empty library with no current version and no folders
    /// gives 1.
    /// </summary>
    private static int Next(int? current, int newest) => Math.Max(current.GetValueOrDefault(), newest) + 1;

    /// <summary>Every version that reads, by number; <paramref name="newest"/> is the highest
    /// numbered folder, read or not.</summary>
    private Dictionary<int, JsonObject> Versions(out int newest)
    {
        // Newest counts every numerically named folder, including unreadable or collection-less
        // ones, so a new version never reuses a folder number.
        newest = 0;
        var versions = new Dictionary<int, JsonObject>();
        var folder = new DirectoryInfo(Path.Combine(this.Root, VersionsFolder));
        if (!folder.Exists) return versions;

        foreach (var sub in folder.EnumerateDirectories())
        {
            // Staging folders are named "<n>.tmp-<guid>" and fail this parse, so they are neither
            // read nor counted.
            if (!int.TryParse(sub.Name, NumberStyles.None, CultureInfo.InvariantCulture, out var version)) continue;

            newest = Math.Max(newest, version);
            try
            {
                var read = this.ReadVersion(version);
                if (read != null) versions[version] = read;
            }
            catch (JsonException e)
            {
                // Only unparseable versions are skipped; I/O and access errors still propagate to
                // the caller.
                Log.Warn($"Firm library version {version} unreadable; left out\n{FailureCause.Of(e)}");
            }
        }

        return versions;
    }

    private JsonObject? ReadVersion(int version)
    {
        var path = Path.Combine(this.Root, VersionsFolder, version.ToString(CultureInfo.InvariantCulture), CollectionFile);
        // A folder without a collection file reads as null, and Versions leaves it out.
        if (!File.Exists(path)) return null;

        return JsonNode.Parse(File.ReadAllText(path, Encoding.UTF8)) as JsonObject
            ?? throw new JsonException($"version {version}: not an object");
    }

    private List<LibraryHistoryEntryDto> ReadHistory()
    {
        var path = Path.Combine(this.Root, HistoryFile);
        try
        {
            // No history file, or one holding JSON null, reads as an empty history.
            return !File.Exists(path)
                ? new List<LibraryHistoryEntryDto>()
                : JsonSerializer.Deserialize<List<LibraryHistoryEntryDto>>(AtomicFile.ReadAllText(path), BindJson.Options)
                    ?? new List<LibraryHistoryEntryDto>();
        }
        catch (JsonException e)
        {
            // Rethrown with the file name in front so the refusal detail says which file failed.
            throw new JsonException(HistoryFile + ": " + e.Message, e);
        }
    }

    /// <summary>The history up to <paramref name="current"/>, newest first.</summary>
    private List<LibraryHistoryEntryDto> History(int? current) =>
        this.ReadHistory()
            .Where(e => e.Version <= current.GetValueOrDefault())
            .OrderByDescending(e => e.Version)
            .ToList();

    private byte[]? TemplateBytes(string sha, IEnumerable<int> versions)
    {
        // The sha is checked as hex before it is joined into any file path or passed to the
        // covers.
        if (!Sha256Hex.IsValid(sha)) return null;

        return this.StoredTemplate(sha, versions) ?? this.Covers?.Original(sha);
    }

    /// <summary>The template from the newest version whose copy still matches its sha.</summary>
    private byte[]? StoredTemplate(string sha, IEnumerable<int> versions)
    {
        // Newest version first; a copy whose hash no longer matches its name is skipped, and an
        // older version's copy is tried.
        foreach (var version in versions.OrderDescending())
        {
            var path = Path.Combine(this.Root, VersionsFolder, version.ToString(CultureInfo.InvariantCulture),
                TemplatesFolder, sha + ".docx");
            if (!File.Exists(path)) continue;

            var bytes = File.ReadAllBytes(path);
            if (string.Equals(Sha256Hex.Of(bytes), sha, StringComparison.OrdinalIgnoreCase))
                return bytes;
        }

        return null;
    }

    /// <summary>Writes the version through a staging folder, then the history and the current
    /// pointer. Null when all of it was written.</summary>
    private LibraryPublishResultDto? StoreVersion(int version, string collection,
        IReadOnlyDictionary<string, byte[]> templates, IReadOnlyList<LibraryHistoryEntryDto> history)
    {
        var target = Path.Combine(Path.Combine(this.Root, VersionsFolder), version.ToString(CultureInfo.InvariantCulture));
        // The random suffix keeps concurrent stagings from colliding, and the suffixed name is
        // skipped when versions are listed.
        var staging = $"{target}.tmp-{Guid.NewGuid():N}";

        try
        {
            Directory.CreateDirectory(Path.Combine(staging, TemplatesFolder));
            File.WriteAllText(Path.Combine(staging, CollectionFile), collection);
            foreach (var (name, bytes) in templates)
                File.WriteAllBytes(Path.Combine(staging, TemplatesFolder, name), bytes);

            // Checked after writing: if the target folder appeared, the staging copy is deleted
            // and the number refused as already taken.
            if (Directory.Exists(target))
            {
                Directory.Delete(staging, true);
                return Refusal(LibraryPublishResultRefused.VersionExists, version: version);
            }

            // The move makes the version folder appear complete under its number, never half
            // written.
            Directory.Move(staging, target);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"Firm library version {version} not written\n{FailureCause.Of(e)}");
            try
            {
                // A cleanup failure is only logged, so the original write error is still what gets
                // reported.
                if (Directory.Exists(staging))
                    Directory.Delete(staging, true);
            }
            catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException)
            {
                Log.Warn("Firm library staging folder left behind\n" + FailureCause.Of(cleanup));
            }
            return Refusal(LibraryPublishResultRefused.WriteFailed, e.Message);
        }

        try
        {
            // History first, pointer last: if the pointer write fails, the old version stays
            // current and the extra history entry is dropped by the next publish's trim.
            AtomicFile.WriteAllText(Path.Combine(this.Root, HistoryFile), JsonSerializer.Serialize(history, BindJson.Options));
            AtomicFile.WriteAllText(Path.Combine(this.Root, CurrentFile),
                new JsonObject { ["version"] = version }.ToJsonString());
            return null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Log.Warn($"Firm library version {version} written but not made current\n{FailureCause.Of(e)}");
            return Refusal(LibraryPublishResultRefused.WriteFailed, e.Message);
        }
    }

    /// <summary>
    /// UTC in round-trip ("O") format with the invariant culture, the text stored as publishedAt
    /// and the lock's TakenAt.
    /// </summary>
    private string Now() => this.Clock.UtcNow.ToString("O", CultureInfo.InvariantCulture);

    /// <summary>One refusal for every publish: the reason, with the detail once.</summary>
    private static LibraryPublishResultDto Refusal(
        LibraryPublishResultRefused reason,
        string? detail = null,
        int? version = null,
        PublishLockDto? lock_ = null) => new()
    {
        Refused = reason,
        Detail = detail ?? (version is int v ? $"v{v}" : null),
        Lock = lock_,
    };

    #endregion
}
