/*
 * Rechecks a matter's sources against the configured intake and previews what a new source would
 * add. For "sources.check", each selected source is listed by the intake and matched against the
 * library, giving newDocument, relink and adoptVersion findings. Any bytes read for those findings
 * go into the artefact store, and the results are recorded on the operation before a job.completed
 * event is raised. One set of reported finding keys, seeded from the operation, is shared by every
 * source in a call, so a key is reported at most once across sources. For "sources.preview", files
 * already in the library are dropped before the intake's own preview, or the engine's, is built.
 */
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Rechecks a matter's sources for new, moved and changed files, and previews what a
/// new source would add to the library</summary>
internal static class SourceCheckHandlers
{
	/// <summary>
	/// Used only to warn when checking one source fails.
	/// </summary>
	private static readonly ILog Log = LogManager.GetLogger(typeof(SourceCheckHandlers));

	/// <summary>
	/// ops gives the operation engine for a session, and reads hashes DMS files for the engine's
	/// preview. Both handlers throw notImplemented when no intake is configured.
	/// </summary>
	public static void Register(BindEngine engine, Func<IMatterSession, OperationEngine> ops, IntakeReads reads)
	{
		engine.Router.HandleInMatter<SourcesCheckRequest, SourcesCheckResponse>("sources.check",
			(session, request, context, ct) =>
			{
				// Without an intake there is nothing to check against
				var intake = engine.Options.Intake ?? throw new BindQueryException("notImplemented");

				// The snapshot is read by every source's check, and the same operation records the
				// results below.
				var operation = ops(session);
				var matter = operation.Snapshot;
				// A single timestamp is shared by all checks made in this call.
				var checkedAt = MatterJson.IsoNow(engine.Clock.UtcNow);
				var store = new ArtefactStore(engine.Options.StoreRoot);
				// This set is passed by reference and grown by CheckResult, so later sources skip
				// keys that earlier sources reported.
				var reported = operation.SourceFindings();

				// A null SourceIds checks every source. ToList runs each check once, in source
				// order, before anything is recorded.
				var results = matter.Objects("sources")
					.Where(source => request.SourceIds == null
					                 || request.SourceIds.Contains(source.Str("id")))
					.Select(source => CheckResult(matter, source, intake, store, reported,
						operation.SourceChecksOf(source.Str("id")), checkedAt))
					.ToList();
				operation.RecordSourceChecks(results);

				// A failure in any source sets "failed" even when others found something. For
				// example, one failing source and one with 3 findings gives count 3 with context
				// "failed".
				var findings = results.Sum(result => result.Findings.Count);
				var data = new Dictionary<string, object?> { ["count"] = findings };
				if (results.Any(result => result.ErrorKey != null))
				{
					data["context"] = "failed";
				}
				else if (findings == 0)
				{
					data["context"] = "none";
				}

				// The job is reported as completed straight away, with the number of sources
				// checked, not findings, in its row.
				var jobId = engine.NextJobId();
				var completed = new JobCompletedDto { JobId = jobId, Result = data };
				context.Raise("job.completed", completed);
				engine.Active.Ended(session,
					BackgroundJobs.Row(jobId, JobKind.SourceCheck, new Dictionary<string, object?> { ["count"] = results.Count }, 1), completed);
				return new SourcesCheckResponse { JobId = jobId };
			});

		engine.Router.HandleInMatter<NewSourceDto, SourcePreviewDto>("sources.preview", (session, source, context, ct) =>
		{
			var intake = engine.Options.Intake ?? throw new BindQueryException("notImplemented");
			var matter = ops(session).Snapshot;
			var filteredOut = 0;

			// Files already in the library are not offered again
			if (source is NewSourceFilesDto files)
			{
				// Holds the ref keys of all library documents, compared ordinally like the keys of
				// the offered files.
				var inLibrary = matter.Objects("library").Select(document => IntakeHandlers.RefKey(document["source"])).ToHashSet(StringComparer.Ordinal);
				var intakeable = files.Files.Where(file => !inLibrary.Contains(RefKeyOf(file.Ref))).ToList();
				// For example, 5 files of which 2 are already in the library gives filteredOut 2,
				// and the source is replaced by a copy holding the other 3.
				filteredOut = files.Files.Count - intakeable.Count;
				source = files with { Files = intakeable };
			}

			// The intake's own preview if it has one, else the engine's
			var preview = intake.Preview(source)
			              ?? Preview(matter, intake, source, new ArtefactStore(engine.Options.StoreRoot), reads, engine, session);

			// The removed files are added to whichever preview was returned.
			if (filteredOut == 0)
			{
				return preview;
			}

			return preview with { AlreadyInLibrary = preview.AlreadyInLibrary + filteredOut };
		});
	}

	/// <summary>One source, checked against its intake listing</summary>
	private static SourceCheckResult CheckResult(
		JsonObject matter, JsonObject source, ISourceIntake intake, ArtefactStore store,
		HashSet<string> alreadyReported, IReadOnlyList<SourceCheck> prior, string checkedAt)
	{
		var sourceId = source.Str("id")!;
		// The whole library supplies document ids and known hashes. versions holds only this
		// source's documents.
		var library = matter.Objects("library").ToList();
		var versions = library.Where(doc => doc.Str("sourceId") == sourceId).ToList();
		var check = new SourceCheck { SourceId = sourceId, Trigger = SourceCheckTrigger.Manual, CheckedAt = checkedAt };
		var targetName = TargetName(source);

		try
		{
			// The source is rebuilt in the shape it was added with and checked against all library
			// ids and the prior checks.
			var listing = intake.Check(
				NewSource(source, versions),
				new List<string>(library.Select(document => document.Str("id")!)), prior);

			// Findings already reported, for this or another source, are not reported again
			var reportedNow = new HashSet<string>(alreadyReported, StringComparer.Ordinal);
			var (findings, missing) = Findings(library, versions, source, listing, reportedNow);

			// Only findings whose file was read carry bytes; relinks never do.
			foreach (var finding in findings.Where(finding => finding.Bytes != null))
			{
				var (_, bytes) = finding;
				store.Put(bytes!);
			}
			alreadyReported.UnionWith(reportedNow);

			return new SourceCheckResult(
				check with { MissingAtSource = missing },
				targetName,
				new List<SourceFinding>(findings.Select(finding => finding.Finding)));
		}
		catch (Exception exception) when (exception is BindQueryException or IOException or UnauthorizedAccessException)
		{
			// Only these three exception types become an ErrorKey on the result; any other
			// exception ends the whole request.
			Log.Warn($"checking source {sourceId} failed\n{FailureCause.Of(exception)}");
			return new SourceCheckResult(check with { ErrorKey = FailureOf(exception) }, targetName,
				Array.Empty<SourceFinding>());
		}
	}

	/// <summary>
	/// A dmsWorkspace source uses its name when it has one; every other source uses "Source check".
	/// </summary>
	private static string TargetName(JsonObject source) =>
		source.Str("kind") == "dmsWorkspace" ? source.Str("name") ?? "Source check" : "Source check";

	/// <summary>The versions to adopt on open, one result per source, each version an
	/// <c>adoptVersion</c> finding carrying its content hash</summary>
	internal static IReadOnlyList<SourceCheckResult> FoundOnOpen(JsonObject m, JsonObject versions, string checkedAt)
	{
		// Every key of versions must be a library document id, or the lookup below throws.
		var documents = m.Objects("library").ToDictionary(doc => doc.Str("id")!, StringComparer.Ordinal);

		return new List<SourceCheckResult>(
			versions.GroupBy(v => documents[v.Key].Str("sourceId")!)
				.Select(g =>
				{
					var check = new SourceCheck { SourceId = g.Key, Trigger = SourceCheckTrigger.OnOpen, CheckedAt = checkedAt };
					// Single throws unless exactly one source has the group's id.
					var name = TargetName(m.Objects("sources").Single(source => source.Str("id") == g.Key));
					var findings = new List<SourceFinding>(g.Select(v =>
					{
						// The clone is needed because it becomes the params child of a new object,
						// and a JSON node can have only one parent.
						var version = v.Value!.DeepClone().AsObject();
						var number = version.Int("version")!.Value;
						// A missing hash is taken from the document's version with the same
						// number.
						if (version["sha256"] == null)
						{
							version["sha256"] = documents[v.Key].Objects("versions")
								.Single(x => x.Int("version") == number).Str("sha256");
						}

						return new SourceFinding("adoptVersion", v.Key,
							new JsonObject { ["sourceVersion"] = number, ["sha256"] = version["sha256"]!.DeepClone(), ["params"] = version });
					}));
					return new SourceCheckResult(check, name, new List<SourceFinding>(findings));
				}));
	}

	/// <summary>
	/// IOException and any other exception not listed here map to SourceUnavailable.
	/// </summary>
	internal static JobErrorKey FailureOf(Exception exception) => exception switch
	{
		BindQueryException { Key: "signInRequired" } => JobErrorKey.SignInRequired,
		BindQueryException { Key: "noAccess" } => JobErrorKey.NoAccess,
		UnauthorizedAccessException => JobErrorKey.NoAccess,
		_ => JobErrorKey.SourceUnavailable
	};

	/// <summary>A finding and the content bytes to keep in the artefact store, if any</summary>
	private sealed record Found(SourceFinding Finding, byte[]? Bytes);

	/// <summary>The check's findings from its listing: new documents, relinks and new versions,
	/// relinks before new versions; and the ids of the source's documents the listing no
	/// longer offers</summary>
	private static (List<Found> Findings, List<string> Missing) Findings(
		List<JsonObject> library, List<JsonObject> documents, JsonObject source, IntakeListing listing, HashSet<string> reported)
	{
		// newDocument and any other kind rank 0, relink 1 and adoptVersion 2. OrderBy is stable,
		// so listing order is kept within a rank.
		static int Rank(Found found) => found.Finding.Kind switch
		{
			"relink" => 1,
			"adoptVersion" => 2,
			_ => 0
		};

		var sourceId = source.Str("id");
		// Holds hashes from every document of every source, so a file identical to any kept
		// version is not offered as new.
		var known = library.SelectMany(document => document.Objects("versions"))
			.Select(version => version.Str("sha256"))
			.OfType<string>()
			.ToHashSet(StringComparer.Ordinal);
		// Matching by hash is limited to documents whose own ref is no longer listed, which marks
		// them as moved.
		var listed = listing.Files.Select(file => RefKeyOf(file.Ref)).ToHashSet(StringComparer.Ordinal);
		var findings = new List<Found>();
		var seen = new HashSet<string>(StringComparer.Ordinal);

		// Reported at most once per key
		void ReportOnce(SourceFinding finding, byte[]? content)
		{
			// Add returns false for a key that is already present, so duplicates are dropped.
			if (reported.Add(finding.Key))
			{
				findings.Add(new Found(finding, content));
			}
		}

		foreach (var file in listing.Files)
		{
			// The file is read at most once, and only when its hash is needed
			byte[]? bytes = null;
			string? sha = null;
			// Sha() reads the file once and caches the hash; as a side effect it sets bytes.
			// Arguments are evaluated left to right, so bytes is already set when it is passed
			// after the Sha() call.
			string Sha() => sha ??= Sha256Hex.Of(bytes = file.Read());

			// Matching is by same ref, then same id, then, only when the listing gives no version
			// number, an unlisted document holding the same hash.
			var document = documents.FirstOrDefault(d => IntakeHandlers.RefKey(d["source"]) == RefKeyOf(file.Ref))
			               ?? documents.FirstOrDefault(d => file.Id != null && d.Str("id") == file.Id)
			               ?? (file.Version == null
				               ? documents.FirstOrDefault(d => !listed.Contains(IntakeHandlers.RefKey(d["source"])) && HasVersion(d, Sha()))
				               : null);

			if (document == null)
			{
				// An unmatched file is new only if it converts and its hash is unknown.
				if (SourceFiles.Converts(file.Name) && !known.Contains(Sha()))
				{
					var entry = new JsonObject { ["sourceId"] = sourceId, ["ref"] = MatterJson.Node(file.Ref), ["title"] = file.Title };
					var stub = new JsonObject();
					MatterJson.Put(stub, "location", file.Location);
					ReportOnce(new SourceFinding("sourceChange.newDocument", null, AsEntry(entry, stub, file, Sha())), bytes);
				}
			}
			else
			{
				var id = document.Str("id")!;
				seen.Add(id);
				// A match by id or hash means the ref differs, and that gives a relink, as does a
				// move reported by the intake.
				if (IntakeHandlers.RefKey(document["source"]) != RefKeyOf(file.Ref) || file.MovedFrom != null)
				{
					ReportOnce(new SourceFinding("relink", id, new JsonObject
					{
						["ref"] = MatterJson.Node(file.Ref),
						["params"] = new JsonObject
						{
							["from"] = file.MovedFrom ?? Relative(source, document["source"]),
							["to"] = file.Location ?? Relative(source, MatterJson.Node(file.Ref))
						}
					}), null);
				}

				// A version without a number counts as 1, and Max needs at least one entry in
				// versions.
				var latest = document.Objects("versions").Max(version => version.Int("version") ?? 1);
				// For example, with latest 3, a listed version 3 gives nothing and version 4
				// adopts 4. Without a listed version, an unseen hash adopts latest+1, which is 4.
				if (file.Version is { } sourceVersion ? sourceVersion > latest : !HasVersion(document, Sha()))
				{
					var number = file.Version ?? latest + 1;
					ReportOnce(new SourceFinding("adoptVersion", id, AsEntry(
						new JsonObject { ["sourceVersion"] = number },
						new JsonObject { ["version"] = number }, file, Sha())), bytes);
				}
			}
		}

		// These are the source's documents that no listed file matched.
		var missing = documents.Select(document => document.Str("id")!).Where(id => !seen.Contains(id)).ToList();

		return (findings.OrderBy(Rank).ToList(), missing);
	}

	/// <summary>A finding's entry with the file's hash, page count, format and password flag</summary>
	private static JsonObject AsEntry(JsonObject entry, JsonObject parameters, IntakeFile file, string sha256)
	{
		// The hash goes into both the entry and its params. Pages are set only when positive, and
		// an empty format counts as none.
		entry["sha256"] = sha256;
		parameters["sha256"] = sha256;
		if (file.PageCount > 0)
		{
			entry["pageCount"] = file.PageCount;
			parameters["pages"] = file.PageCount;
		}
		if (file.Encrypted)
		{
			parameters["needsPassword"] = 1;
		}
		MatterJson.Put(entry, "format", string.IsNullOrEmpty(file.Format) ? null : file.Format);
		entry["params"] = parameters;
		return entry;
	}

	private static bool HasVersion(JsonObject document, string sha256) =>
		document.Objects("versions").Any(version => version.Str("sha256") == sha256);

	/// <summary>
	/// A typed ref is turned into JSON so it keys the same way as the refs stored in the matter.
	/// </summary>
	private static string RefKeyOf(SourceRef reference) => IntakeHandlers.RefKey(MatterJson.Node(reference));

	/// <summary>A reference as shown in a relink: a local path relative to a folder source's
	/// root when it lies under it, else the path or the reference's id</summary>
	private static string Relative(JsonObject source, JsonNode? reference)
	{
		if (reference.Str("kind") == "local" && reference.Str("path") is { } path)
		{
			// The test is a case-insensitive string prefix. For example, root C:\Docs and path
			// C:\Docs\a\b.pdf give "a/b.pdf".
			if (source.Str("kind") == "folder" && source.Str("path") is { } root
			                                   && path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				return Path.GetRelativePath(root, path).Replace('\\', '/');
			}

			return path;
		}

		// A ref that is not local shows its id, or "" when it has none.
		return reference.Str("id") ?? "";
	}

	private static SourcePreviewDto Preview(
		JsonObject matter, ISourceIntake intake, NewSourceDto newSource, ArtefactStore store, IntakeReads reads,
		BindEngine engine, IMatterSession session)
	{
		var library = matter.Objects("library").ToList();
		var inLibrary = library.Select(document => IntakeHandlers.RefKey(document["source"])).ToHashSet(StringComparer.Ordinal);
		var listing = intake.List(newSource, new List<string>(library.Select(document => document.Str("id")!)));
		var intakeable = listing.Files
			.Where(file => !inLibrary.Contains(RefKeyOf(file.Ref)))
			.ToList();
		// Counts listed files already in the library; the intake's own duplicates are added at the
		// end.
		var alreadyInLibrary = listing.Files.Count - intakeable.Count;

		var convertible = intakeable.Where(file => SourceFiles.Converts(file.Name)).ToList();
		string? account = null;
		var dmsFiles = convertible.Where(file => file.Ref is SourceRefDms).ToList();
		var systems = dmsFiles.Select(file => ((SourceRefDms)file.Ref).System).Distinct().ToList();
		// A system is shown only when every DMS file shares one.
		DmsSystem? system = systems.Count == 1 ? systems[0] : null;

		// A "Reading files" job shows while the DMS files are hashed
		try
		{
			// account gets a job id on the first progress callback, so the "Reading files" job
			// appears only once progress is reported. finally drops it even when hashing throws.
			reads.Hashes(store, dmsFiles, false, (done, total) =>
				engine.Active.ShowNow(session, IntakeHandlers.Reading(account ??= engine.NextJobId(), done, total, system)));
		}
		finally
		{
			if (account != null)
			{
				engine.Active.DropNow(session, account);
			}
		}

		return new SourcePreviewDto
		{
			Total = convertible.Count,
			ByType = new List<SourcePreviewByTypeDto>(convertible.GroupBy(file => SourceFiles.TypeOf(file.Name)).Select(group =>
				new SourcePreviewByTypeDto { Type = group.Key, Count = group.Count() })),
			Unsupported = new List<SourcePreviewUnsupportedDto>(intakeable
				.Where(file => !SourceFiles.Converts(file.Name))
				.Select(file => new SourcePreviewUnsupportedDto { Name = file.Name })),
			PasswordProtected = new List<SourcePreviewPasswordProtectedDto>(convertible
				.Where(file => file.Encrypted)
				.Select(file => new SourcePreviewPasswordProtectedDto { Name = file.Name })),
			AlreadyInLibrary = alreadyInLibrary + listing.AlreadyInLibrary.Count,
			FilteredOut = listing.FilteredOut
		};
	}

	/// <summary>The source back in the shape it was added with: a files source lists its
	/// documents' files, any other is the stored source without its id</summary>
	private static NewSourceDto NewSource(JsonObject source, List<JsonObject> list)
	{
		if (source.Str("kind") == "files")
		{
			// Each document gives back its ref with zero bytes. A non-local name is the title plus
			// the adopted version's format, else "pdf", e.g. "Lease.docx".
			return new NewSourceFilesDto { Files = new List<SourceFileDto>(list.Select(x =>
			{
				var documentRef = MatterJson.Read<SourceRef>(x["source"])!;
				var latest = x.Objects("versions").FirstOrDefault(v => v.Int("version") == x.Int("adoptedVersion"));
				var name = documentRef is SourceRefLocal local
					? Path.GetFileName(local.Path)
					: $"{x.Str("title")}.{latest?.Str("format") ?? "pdf"}";
				return new SourceFileDto { Name = name, Ref = documentRef, Type = SourceFiles.TypeOf(name), Bytes = 0 };
			})) };
		}

		// Only the id is removed from the stored source; the rest is read back unchanged as the
		// new-source shape.
		var copy = source.DeepClone().AsObject();
		copy.Remove("id");
		return MatterJson.Read<NewSourceDto>(copy)!;
	}
}
