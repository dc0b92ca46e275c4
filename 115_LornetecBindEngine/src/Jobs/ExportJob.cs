using System.Globalization;
using System.IO;
using System.Text.Json;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using static Lornetec.Bind.Engine.Views.ExportViews;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The export job: make an export (or take a kept verified one), write each file under the export
/// policy, check what was written, and record the event.
/// </summary>
internal static class ExportJob
{
	static readonly ILog Log = LogManager.GetLogger(typeof(ExportJob));

	/// <summary>The kept output is protected.</summary>
	public static bool Protects(ExportRequestDto r) =>
		!string.IsNullOrEmpty(r.Protection.Password)
		|| !r.Protection.Allow.Print || !r.Protection.Allow.Copy || !r.Protection.Allow.Edit;

	/// <summary>Make the export — either route — check it, then write a policy-bound copy of each file.</summary>
	public static async Task RunAsync(
		BindEngine engine,
		MatterSession session,
		Func<IMatterSession, OperationEngine> ops,
		ExportInputs inputs,
		Task<GenerateOptions> ready,
		CancellationToken ct)
	{
		var options = await ready.ConfigureAwait(false);
		// Each run has its own job id, the one its handler issued, and so its own working folder.
		var jobId = inputs.JobId;
		var store = new ArtefactStore(options.Root);
		var workDir = Path.Combine(store.WorkingDir, jobId);
		var recorded = new List<MatterRecordFile>();

		// The working folder is removed before the completion event is raised.
		Task FinishAsync<T>(string name, T payload)
		{
			EngineScratch.Remove(workDir);
			return engine.Changes.FinishAsync(name, jobId, payload);
		}

		// The source's single page run — the shared generate run, or its stored output's verification.
		var source = inputs.Select(options);
		// Both routes throw ExportException unless the output passed verification. A generated run
		// must also be exportable given the acknowledged warnings.
		var (storedOutput, manifest, tables, measured) = await RunSourceAsync(
			options, source, inputs.Acknowledged, jobId, ct).ConfigureAwait(false);
		var exportFiles = await inputs.Files(measured).ConfigureAwait(false);

		// Every file is written from its verified store copy.
		var written = new List<(string Name, string Path, string Sha)>();
		var index = 0;
		foreach (var file in exportFiles)
		{
			// The index is 1-based. It names each write task and reports how many files are done.
			index++;
			// Each file is re-checked against the store by its kind's hash just before writing. A
			// kind absent from the tables throws KeyNotFoundException.
			var verified = await StoredPathAsync(store, tables[file.Dto.Kind], ct).ConfigureAwait(false);
			written.Add(await WriteAsync(options, workDir, jobId, index, verified, file, inputs, ct).ConfigureAwait(false));
			Progress(engine, jobId, ExportPhase.Writing, index, exportFiles.Count);
		}
		// The manifest is added after every file, so it is always last in the written and recorded
		// lists and isn't counted in progress.
		written.Add(WriteManifest(workDir, "manifest.json", manifest));

		foreach (var (name, _, _) in written)
			recorded.Add(new MatterRecordFile { Name = name });

		// The handover receipt, when this event started a send.
		if (inputs.Destination == "send")
			AppendRecord(ops(session), engine, inputs, recorded, session.SendStarted);

		var output = new RunRequestResultDto
		{
			Files = [.. written.Select(w => new ResultFileDto
			{
				Name = w.Name,
				Artefact = new ArtefactRefDto { Sha256 = w.Sha, Name = Path.GetFileName(w.Path) },
			})],
		};
		var product = new ExportProductDto(
			JobId: jobId, Output: output,
			Summary: new ExportSummaryDto { Destination = inputs.Request.Destination });
		// A send completes as "sendComplete" carrying whether the send started. Every other
		// destination completes as "<destination>Complete".
		if (inputs.Request.Destination == "send")
			await FinishAsync("sendComplete", new SendCompleteDto(product, session.SendStarted)).ConfigureAwait(false);
		else
			await FinishAsync($"{inputs.Request.Destination}Complete", product).ConfigureAwait(false);
	}

	static void Progress(BindEngine engine, string jobId, ExportPhase phase, int done, int total) =>
		engine.Changes.Progress(new JobProgressDto
		{
			JobId = jobId, Phase = ViewJson.Name(phase), Done = done, Total = total,
		});

	/// <summary>
	/// The job's one page step — a kept verified output, or the export pipeline — returning where the
	/// output is, the manifest that grounds every release, its single outputs by kind, and the
	/// measured front matter of a fresh run.
	/// </summary>
	static async Task<(string? StoredOutput, ManifestDto Manifest, IReadOnlyDictionary<OutputKind, string> Tables,
		MeasuredFrontMatter? Measured)> RunSourceAsync(
			GenerateOptions options,
			ExportSource source,
			IReadOnlyList<ValidationIssueDto> acknowledged,
			string jobId,
			CancellationToken ct) =>
		source switch
		{
			ExportSource.Verified(var sha, var manifest, true) verified =>
				(await StoredPathAsync(new ArtefactStore(options.Root), sha, ct).ConfigureAwait(false), manifest,
					verified.Tables, null),
			ExportSource.Verified => throw new ExportException(
				JobErrorKey.OutputVerify, "the kept output didn't pass verification"),
			ExportSource.Generate(var generateInputs, var rerun, _) => await GenerateJob.RunAsync(
				generateInputs, options, jobId + "-generate", ct, null, rerun).ConfigureAwait(false) is
				{ Result: var result, OutputPath: var outputPath, FrontMatter: var measured }
				&& FieldTerms.Exportable(result, acknowledged)
					? (outputPath, result.Manifest, PolicyOutputs.Singles(
						result.Manifest.Outputs.Select(o => (o.Kind, o.Sha256))), measured)
					: throw new ExportException(JobErrorKey.OutputVerify, "the output didn't pass verification"),
			_ => throw new InvalidOperationException($"unknown source {source}"),
		};

	/// <summary>A stored artefact's path, once its bytes are checked to still hash to its name.</summary>
	static async Task<string> StoredPathAsync(ArtefactStore store, string sha, CancellationToken ct)
	{
		// A malformed hash never reaches PathOf and is reported as missing from the store.
		var path = Sha256Hex.IsValid(sha) ? store.PathOf(sha) : null;
		if (path is null || !File.Exists(path))
			throw new ExportException(JobErrorKey.OutputVerify, $"the verified output {sha} is no longer in the store");

		string actual;
		await using (var stream = File.OpenRead(path))
			actual = await Sha256Hex.OfAsync(stream, ct).ConfigureAwait(false);
		// The store is addressed by hash, so a file whose bytes no longer hash to its name is
		// refused as changed.
		if (actual != sha)
			throw new ExportException(JobErrorKey.OutputVerify, $"the verified output {sha} changed in the store");
		return path;
	}

	/// <summary>One stored artefact, copied into the job's folder.</summary>
	static async Task<(string Name, string Path, string Sha)> CopyStoredAsync(
		string workDir, string name, string path, string sha)
	{
		Directory.CreateDirectory(workDir);
		// The GUID suffix keeps repeated copies in one folder from overwriting each other.
		var copy = Path.Combine(workDir, $"stored-{Guid.NewGuid():N}");
		await using (var from = File.OpenRead(path))
		await using (var to = File.Create(copy))
			await from.CopyToAsync(to).ConfigureAwait(false);
		return (name, copy, sha);
	}

	/// <summary>The manifest, written into the job's folder.</summary>
	static (string Name, string Path, string Sha) WriteManifest(string workDir, string name, ManifestDto manifest)
	{
		Directory.CreateDirectory(workDir);
		var path = Path.Combine(workDir, $"manifest-{Guid.NewGuid():N}.json");
		// The hash is taken from the exact bytes written, so it matches the file on disk.
		var bytes = JsonSerializer.SerializeToUtf8Bytes(manifest, BindJson.Options);
		File.WriteAllBytes(path, bytes);
		return (name, path, Sha256Hex.Of(bytes));
	}

	/// <summary>The send record: one MatterRecord event, appended through the same writer as every other.</summary>
	static MatterRecord AppendRecord(
		OperationEngine ops, BindEngine engine, ExportInputs inputs, IReadOnlyList<MatterRecordFile> files, bool sent) =>
		ops.AppendRecord(id => new MatterRecord
		{
			Id = id,
			Kind = MatterRecordKind.Send,
			Actor = engine.Options.Actor,
			At = MatterJson.IsoNow(engine.Clock.UtcNow),
			BundleId = inputs.BundleId,
			FinalNumber = inputs.Request.FinalNumber,
			Destination = inputs.Destination,
			Recipients = [.. inputs.Recipients.Select(x => x.Name)],
			SentTo = [.. inputs.Recipients
				.Select(x => new MatterRecordSentTo
				{
					Name = x.Name, Role = x.Role, AudienceId = x.AudienceId,
				})],
			// The intent always; for a receipted send it is the same "send".
			SentVia = inputs.Request.Destination,
			// Every recorded file by name, in the order the job produced them.
			Files = [.. files],
			Status = sent ? HistoryEntryRecordStatus.Sent : HistoryEntryRecordStatus.NotSent,
			// The attachments that actually arrived, by name; null when nothing was sent.
			Arrived = sent ? [.. files.Select(x => x.Name)] : null,
			// The effective values the client draft sent.
			Params = inputs.Params,
			// The title → draft-placeholder inputs the client draft sent.
			Inputs = inputs.DraftInputs,
			// The warnings released and acknowledged at bind.
			AcknowledgedWarnings = inputs.Acknowledged.Count > 0 ? inputs.Acknowledged : null,
		});

	/// <summary>
	/// JSON literals are lowercase, unlike bool.ToString(), which gives "True".
	/// </summary>
	static string Json(bool value) => value ? "true" : "false";

	/// <summary>
	/// Invariant culture keeps numbers free of locale digit grouping or symbols.
	/// </summary>
	static string Invariant(int value) => value.ToString(CultureInfo.InvariantCulture);

	/// <summary>Write one verified file into the job's folder under the export policy, and check what came back.</summary>
	static async Task<(string Name, string Path, string Sha)> WriteAsync(
		GenerateOptions options, string workDir, string jobId, int index, string verified, ExportFile file,
		ExportInputs inputs, CancellationToken ct)
	{
		var request = inputs.Request;
		var allow = request.Protection.Allow;
		var protect = Protects(request);
		// A "round" parameter overrides the policy watermark, so round 3 gives "DRAFT 3" whatever
		// watermark the request chose.
		var watermark = inputs.Params.TryGetValue("round", out var round)
			? "DRAFT " + Invariant((int)round)
			: request.Protection.Watermark switch
			{
				WatermarkDraftDto        => "DRAFT",
				WatermarkConfidentialDto => "CONFIDENTIAL",
				WatermarkCustomDto c     => c.Text,
				_                        => null,
			};
		// Pages start at 1 when no first page is given. "to" is set only when a last page exists,
		// leaving the range open otherwise.
		var report = new Dictionary<string, string>
		{
			["outDir"]     = workDir,
			["from"]       = Invariant(file.FirstPage ?? 1),
			["protect"]    = Json(protect),
			["allowPrint"] = Json(allow.Print),
			["allowCopy"]  = Json(allow.Copy),
			["allowEdit"]  = Json(allow.Edit),
		};
		if (file.LastPage is { } page)
			report["to"] = Invariant(page);
		if (watermark is not null)
			report["watermark"] = watermark;
		// The timeout grows with page count: 30 s plus 0.1 s per page, so a 200-page file gets 50
		// s.
		var write = TaskSpec.Of($"{jobId}-write-{Invariant(index)}", "export.write", TimeSpan.FromSeconds(30 + 0.1 * file.Dto.Pages), report, [new TaskInput(Path.GetFileName(verified), verified)])
			with { Secret = string.IsNullOrEmpty(request.Protection.Password) ? null : request.Protection.Password };

		var done = await options.Run(new DispatchRequest(write, PriorityClass.P1), ct, null).ConfigureAwait(false);
		// A completed write must carry exactly one output. Any other count, or any other event,
		// ends as WriteFailed.
		var output = done switch
		{
			TaskEvent.Completed { Outputs: [var o] } => o,
			TaskEvent.Failed e => e.ErrorKey == "cancelled"
				? throw new OperationCanceledException()
				: throw new ExportException(TaskOutcomes.JobKeyOf(e.ErrorKey), e.Details ?? e.ErrorKey),
			_ => throw new ExportException(JobErrorKey.WriteFailed, $"export.write ended {done.GetType().Name}"),
		};
		// The write's output is rejected if it lies outside the job's folder, before it is opened
		// or hashed.
		var stray = PipeWorkerPool.OutsideFault(workDir, output.TempPath);
		if (stray is not null)
			throw new ExportException(JobErrorKey.OutputOutsideBase, $"export.write wrote outside its folder: {stray}");
		// The hash is recomputed from the file on disk and must equal the worker's reported hash.
		// The returned hash is this recomputed one.
		string sha;
		await using (var stream = File.OpenRead(output.TempPath))
			sha = await Sha256Hex.OfAsync(stream, ct).ConfigureAwait(false);
		if (sha != output.Hash) throw new ExportException(JobErrorKey.OutputOutsideBase, $"{output.TempPath} doesn't hash to {output.Hash}");
		return (file.Dto.Name, output.TempPath, sha);
	}
}
