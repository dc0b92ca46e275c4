/*
 * Handles service-mode IPC requests: it splits each message into an operation name and a JSON
 * body, routes it to a per-operation handler, and returns that handler's status code and JSON as
 * "status:content". SCAN, CLEAN and CONVERT_TO_PDF decode base64 content and send it through the
 * MIP gate first. The gate either refuses the input or yields readable bytes, possibly decrypted
 * and carrying a warning. Results from decrypted input that show plaintext failures are replaced
 * by refusals. Outputs of decrypted input are recorded in the shared stripped-outputs set, which
 * DMS_EXPORT checks to flag unprotected copies; CLEAN can also reuse cached original bytes through
 * an origin token.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Extensions;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
///     IPC message handler for the Windows service mode of Sweeper.
/// </summary>
internal sealed class SweeperServiceIpcMessageHandler : IIpcMessageHandler
{
	/// <summary>
	/// Stores the injected collaborators. The engine factory returns an Owned engine, so each scan
	/// or clean creates its own engine and disposes it afterwards.
	/// </summary>
	public SweeperServiceIpcMessageHandler(
		Func<Owned<ISweeperEngine>> engineFactory,
		PdfConversionRunner pdfRunner,
		ProfileStore profileStore,
		RecipientProfileResolver profileResolver,
		CleanOriginStore originStore,
		IAddinDmsUploader dmsUploader,
		MipBytesGate mipGate,
		MipStrippedOutputs strippedOutputs)
	{
		this.engineFactory = engineFactory;
		this.pdfRunner = pdfRunner;
		this.profileStore = profileStore;
		this.profileResolver = profileResolver;
		this.originStore = originStore;
		this.dmsUploader = dmsUploader;
		this.mipGate = mipGate;
		this.strippedOutputs = strippedOutputs;
	}

	public TimeSpan AggregationWindow => TimeSpan.Zero;

	public async Task<IpcMessageResponse> HandleMessage(string message)
	{
		// Wire format: "{OPERATION}\n{json body}". Only the first newline separates the operation from
		// the body; a message without a newline is an operation without a body.
		var newlineIndex = message.IndexOf('\n');
		// Example: "SCAN\n{...}" gives operation "SCAN" and body "{...}"; "PROFILES" gives
		// operation "PROFILES" and body "". Only the operation is trimmed, and the body is passed
		// on exactly as received.
		string operation, jsonBody;
		if (newlineIndex < 0)
		{
			operation = message.Trim();
			jsonBody = "";
		}
		else
		{
			operation = message.Substring(0, newlineIndex).Trim();
			jsonBody = message.Substring(newlineIndex + 1);
		}

		logger.Info($"[IPC-Svc] Handling operation: {operation}");

		try
		{
			// A handler's exception, including a null deserialization result or invalid base64
			// thrown outside a handler's own try, becomes a Failed response carrying the exception
			// message. Otherwise the content looks like "200:{...}" or "400:{...}".
			var (statusCode, responseContent) = await InvokeHandler(operation, jsonBody);
			return new IpcMessageResponse.ContentResponse($"{statusCode}:{responseContent}");
		}
		catch (Exception ex)
		{
			logger.Error($"[IPC-Svc] Unhandled error for operation '{operation}'", ex);
			return new IpcMessageResponse.Failed(ex.Message);
		}
	}

	private async Task<(int StatusCode, string ResponseContent)> InvokeHandler(string operation, string jsonBody)
	{
		// Operation names must match exactly and are case-sensitive, so "scan" falls through to
		// the 400 default.
		switch (operation)
		{
			case "SCAN":
				return await HandleScan(jsonBody);
			case "SIMPLE_SCAN":
				return await HandleSimpleScan(jsonBody);
			case "CLEAN":
				return await HandleClean(jsonBody);
			case "CONVERT_TO_PDF":
				return await HandleConvertToPdf(jsonBody);
			case "PROFILES":
				return HandleListProfiles();
			case "RESOLVE_PROFILE":
				return HandleResolveProfile(jsonBody);
			case "DMS_EXPORT":
				return await HandleDmsExport(jsonBody);
			default:
				return (400, Serialize(new { Success = false, Message = $"Unknown operation: {operation}" }));
		}
	}

	private async Task<(int, string)> HandleScan(string jsonBody)
	{
		// Unlike the other JSON handlers, CLEAN and CONVERT_TO_PDF included, SCAN passes
		// unprotectLabelledUnencrypted as false to the gate.
		var request = JsonConvert.DeserializeObject<ServiceScanRequest>(jsonBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize SCAN request");

		// Decode the content to decide if it's MIP-protected
		var bytes = Convert.FromBase64String(request.Content);

		var mipOutcome = await mipGate.OpenAsync("SCAN", request.Path, bytes, unprotectLabelledUnencrypted: false);
		if (mipOutcome is MipBytesOutcome.Refused refused)
		{
			return ScanMipFailure(refused.Issues);
		}

		// Any outcome that is not Refused is treated as Readable; another subtype would make this
		// cast throw, and HandleMessage would turn that into a Failed response.
		var readable = (MipBytesOutcome.Readable)mipOutcome;

		try
		{
			// The stream factory wraps the readable bytes, which may be decrypted plaintext, in a
			// new MemoryStream each time it is called. Request passwords are forwarded.
			var report = await BackgroundScan.Run(
				engineFactory,
				request.Path,
				() => new MemoryStream(readable.Bytes),
				request.Passwords);

			// A decrypted input whose scan reports plaintext failures is refused.
			var scanDto = report.ToDto();
			// On refusal the whole report is discarded and replaced by generic refusal issues for
			// the path, so no results from the plaintext are returned.
			var refusals = readable.PlaintextFailures(scanDto.Issues);
			if (refusals.Count > 0)
			{
				logger.Warn($"[IPC-Svc] SCAN failed for decrypted {request.Path}: {JoinIssueKinds(refusals)}");
				return ScanMipFailure(MipBytesGate.RefusalIssues(request.Path));
			}

			readable.AddWarningTo(scanDto.Issues);
			return (200, Serialize(new MetadataScanResponse { Report = scanDto }));
		}
		catch (Exception ex) when (readable.MipWarning != null)
		{
			// This filter matches only decrypted input, which gets the same generic refusal
			// instead of an engine error that carries the exception text.
			logger.Error($"[IPC-Svc] SCAN failed for decrypted {request.Path}", ex);
			return ScanMipFailure(MipBytesGate.RefusalIssues(request.Path));
		}
		catch (Exception ex)
		{
			// Unprotected input that fails still gets status 200; the failure appears as a refused
			// scan report with one EngineError issue holding the exception message.
			logger.Error($"[IPC-Svc] SCAN failed for {request.Path}", ex);
			var response = new MetadataScanResponse
			{
				Report = RefusedReports.Scan(new[]
				{
					IssueDto.From(new[] { request.Path }, EIssueKind.EngineError, ex.Message),
				}),
			};
			return (200, Serialize(response));
		}
	}

	/// <summary>
	/// The refusal is carried inside the report, so the status code stays 200.
	/// </summary>
	private static (int, string) ScanMipFailure(IssueDto[] issues)
		=> (200, Serialize(new MetadataScanResponse { Report = RefusedReports.Scan(issues) }));

	/// <summary>Maps the first terminal issue to its status; otherwise <see cref="SimpleScanStatus.ContainsMetadata"/> or <see cref="SimpleScanStatus.Clean"/> depending on the report's entries.</summary>
	private static SimpleScanStatus StatusOf(ScanReport report)
	{
		// Issues are checked in report order and the first terminal one decides the result. For
		// example, [informational, PasswordRequired, LoadFailure] gives PasswordRequired.
		foreach (var ii in report.Issues)
		{
			switch (ii.Issue)
			{
				case Issue.PasswordRequired:
					return SimpleScanStatus.PasswordRequired;
				case Issue.PasswordInvalid:
					return SimpleScanStatus.PasswordInvalid;
				case Issue.UnsupportedFile:
					return SimpleScanStatus.UnsupportedFile;
				case Issue.LoadFailure:
				case Issue.EngineFailure:
					return SimpleScanStatus.Error;
				// Other issues are informational: keep scanning.
			}
		}

		// With no terminal issue, one or more entries gives ContainsMetadata and an empty entry
		// list gives Clean.
		return report.Entries.Any() ? SimpleScanStatus.ContainsMetadata : SimpleScanStatus.Clean;
	}

	private async Task<(int, string)> HandleSimpleScan(string jsonBody)
	{
		// The body is a JSON string containing the embedded JSON request.
		var rawBody = JsonConvert.DeserializeObject<string>(jsonBody)
			?? throw new InvalidOperationException("Failed to deserialize SIMPLE_SCAN raw body");
		// The outer string is deserialized without JSON_SETTINGS; only the inner request uses
		// camelCase settings.
		var request = JsonConvert.DeserializeObject<SimpleScanRequestDto>(rawBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize SIMPLE_SCAN request");

		logger.Info($"[IPC-Svc] SIMPLE_SCAN: {request.Path}");

		try
		{
			// Decoding happens inside the try, so invalid base64 gives an Error status here,
			// whereas in SCAN it gives a Failed response. SIMPLE_SCAN does not call the MIP gate
			// and passes no passwords.
			var bytes = Convert.FromBase64String(request.Content);
			// Protected bytes must be skipped: scanning them would report metadata for the ciphertext.
			if (MipBytesGate.IsMipProtected(bytes))
			{
				logger.Info($"[IPC-Svc] SIMPLE_SCAN skipped for {request.Path}: Purview-protected");
				return (200, Serialize(new SimpleScanResponseDto(SimpleScanStatus.MipProtected)));
			}
			var report = await BackgroundScan.Run(
				engineFactory,
				request.Path,
				() => new MemoryStream(bytes));
			return (200, Serialize(new SimpleScanResponseDto(StatusOf(report))));
		}
		catch (Exception ex)
		{
			logger.Error($"[IPC-Svc] SIMPLE_SCAN error for {request.Path}", ex);
			return (200, Serialize(new SimpleScanResponseDto(SimpleScanStatus.Error)));
		}
	}

	private async Task<(int, string)> HandleClean(string jsonBody)
	{
		var request = JsonConvert.DeserializeObject<ServiceCleanRequest>(jsonBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize CLEAN request");

		byte[] bytes;
		string? originToken = null;
		// When a token is present, request.Content is ignored and the bytes come from the origin
		// cache. A token that is no longer cached gives 410.
		if (!string.IsNullOrEmpty(request.OriginToken))
		{
			// Second phase: the original content is taken from the origin cache.
			if (!originStore.TryGet(request.OriginToken!, out bytes))
			{
				logger.Warn($"[IPC-Svc] CLEAN origin token expired for {request.Path}");
				return (410, Serialize(new { Success = false, Message = "Original content is no longer cached" }));
			}

			originToken = request.OriginToken;
		}
		else
		{
			bytes = Convert.FromBase64String(request.Content);
		}

		// The profile id is parsed into either Skip or Clean; any other result is treated as
		// unreachable.
		var target = CleaningTarget.Parse(request.ProfileId);
		if (target is CleaningTarget.Skip)
		{
			// Skipping would hand back protected bytes unchanged; refuse when nothing can unprotect them.
			if (originToken == null && !mipGate.CanUnprotect && MipBytesGate.IsMipProtected(bytes))
			{
				logger.Info($"[IPC-Svc] CLEAN refused for {request.Path}: Purview-protected, skip-cleaning selected and no profile could unprotect it");
				return CleanMipFailure(bytes, originToken, MipBytesGate.RefusalIssues(request.Path));
			}

			// With an origin token already present, the protection check above is bypassed and the
			// cached bytes go straight to the skip path.
			return await SkipCleaning(request, bytes, originToken);
		}

		if (target is not CleaningTarget.Clean clean)
		{
			throw new System.Diagnostics.UnreachableException();
		}

		// Here labelled but unencrypted input is unprotected as well, matching CONVERT_TO_PDF.
		var mipOutcome = await mipGate.OpenAsync("CLEAN", request.Path, bytes, unprotectLabelledUnencrypted: true);
		switch (mipOutcome)
		{
			case MipBytesOutcome.Refused refused:
				return CleanMipFailure(bytes, originToken, refused.Issues);
			case MipBytesOutcome.Readable input:
				return await CleanReadable(request, clean, bytes, input, originToken);
			default:
				throw new System.Diagnostics.UnreachableException();
		}
	}

	/// <summary>
	/// Returns the original bytes unchanged and echoes any origin token back, with a refused
	/// cleaning report.
	/// </summary>
	private static (int, string) CleanMipFailure(byte[] bytes, string? originToken, IssueDto[] issues)
		=> (200, Serialize(new MetadataCleanResponse
		{
			Content = Convert.ToBase64String(bytes),
			OriginToken = originToken,
			Report = RefusedReports.Cleaning(issues),
		}));

	private async Task<(int, string)> SkipCleaning(ServiceCleanRequest request, byte[] bytes, string? originToken)
	{
		logger.Info($"[IPC-Svc] CLEAN skipped for {request.Path}: skip-cleaning profile selected");
		// A client that asked for an origin token gets one even when cleaning is skipped.
		var token = this.StoreOriginForSkippedProtectedFile(request, bytes, originToken);
		// The responder builds the response from the unchanged bytes, using the engine factory.
		var response = await SkipCleaningResponder.BuildResponse(engineFactory, request, bytes, token);
		return (200, Serialize(response));
	}

	private async Task<(int, string)> CleanReadable(
		ServiceCleanRequest request,
		CleaningTarget.Clean target,
		byte[] bytes,
		MipBytesOutcome.Readable input,
		string? originToken)
	{
		// input.Bytes may be decrypted plaintext, while bytes stays the original content. Refusal
		// and error paths return bytes, never the plaintext.
		using var inputStream = new MemoryStream(input.Bytes);

		var password = request.Passwords == null
			? null
			: request.Passwords.ToPasswordResolver();
		// A request with no passwords uses the null resolver, so the engine always receives a
		// resolver object.
		password ??= NullPasswordResolver.Instance;

		try
		{
			// Resolves the policy from the profile id plus any request overrides. An exception
			// here is caught by the handlers below like an engine failure.
			var policy = this.profileStore.ResolvePolicy(target.ProfileId, request.Overrides?.FromDto());
			var config = new Engine.Policies.Config(policy, password, System.Globalization.CultureInfo.CurrentCulture, TimeZoneInfo.Local);

			// The clean runs on the thread pool. The owned engine is disposed when the lambda
			// returns, before the result stream is copied below.
			var (resultStream, report) = await Task.Run(() =>
			{
				using var engine = this.engineFactory();
				return engine.Value.Clean(
					config,
					(FilePath)request.Path,
					inputStream);
			});

			// Copies the result into a buffer and disposes the engine's stream before the response
			// is built.
			using var ms = new MemoryStream();
			using (resultStream)
			{
				resultStream.CopyTo(ms);
			}

			var responseDto = report.ToDto();

			// A decrypted input whose cleaning reports plaintext failures is refused.
			var refusals = input.PlaintextFailures(responseDto.Issues);
			if (refusals.Count > 0)
			{
				logger.Warn($"[IPC-Svc] CLEAN failed for decrypted {request.Path}: {JoinIssueKinds(refusals)}");
				return CleanMipFailure(bytes, originToken, MipBytesGate.RefusalIssues(request.Path));
			}

			var cleanResult = ms.ToArray();
			// The tracked-changes and comments flags come from the raw report, not from the DTO.
			var (hasTrackedChanges, hasComments) = report.SendGateFlags();
			// A decrypted input adds its warning to the report.
			input.AddWarningTo(responseDto.Issues);
			var response = new MetadataCleanResponse
			{
				Content = Convert.ToBase64String(cleanResult),
				Report = responseDto,
				HasTrackedChanges = hasTrackedChanges,
				HasComments = hasComments,
				OriginToken = this.StoreOriginForSkippedProtectedFile(request, bytes, originToken),
			};

			// Outputs of decrypted inputs are recorded as stripped; so are outputs derived from an already
			// stripped input.
			if (input.MipWarning != null)
			{
				this.strippedOutputs.Record("CLEAN", request.Path, cleanResult);
			}
			else if (this.strippedOutputs.Contains(bytes))
			{
				// The lookup uses the original input, so cleaning a file that was already recorded
				// as stripped records its output as derived. DMS_EXPORT can then flag that output
				// too.
				this.strippedOutputs.RecordDerived("CLEAN", request.Path, cleanResult);
			}

			return (200, Serialize(response));
		}
		catch (Exception ex) when (input.MipWarning != null)
		{
			// Matches only decrypted input, which gets the generic refusal and keeps the exception
			// text out of the response.
			logger.Error($"[IPC-Svc] CLEAN failed for decrypted {request.Path}", ex);
			return CleanMipFailure(bytes, originToken, MipBytesGate.RefusalIssues(request.Path));
		}
		catch (Exception ex)
		{
			// Returns the original bytes together with an engine-error report, still with status
			// 200.
			logger.Error($"[IPC-Svc] CLEAN failed for {request.Path}", ex);
			var response = new MetadataCleanResponse
			{
				Content = Convert.ToBase64String(bytes),
				OriginToken = originToken,
				Report = UI.CleanResponses.EngineErrorReport(request.Path, ex),
			};
			return (200, Serialize(response));
		}
	}

	private async Task<(int, string)> HandleConvertToPdf(string jsonBody)
	{
		var request = JsonConvert.DeserializeObject<MetadataConvertToPdfRequest>(jsonBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize CONVERT_TO_PDF request");

		byte[] bytes;
		try
		{
			// Only content that decodes as base64 goes through the MIP gate.
			bytes = Convert.FromBase64String(request.Content);
		}
		catch (FormatException)
		{
			// Content that isn't base64 goes to the runner as it is.
			return (200, Serialize(await pdfRunner.RunAsync(request).ConfigureAwait(false)));
		}

		// A Purview-protected input is opened through the MIP gate; a refusal is returned typed.
		var mipOutcome = await mipGate.OpenAsync("CONVERT_TO_PDF", request.Path, bytes, unprotectLabelledUnencrypted: true);
		if (mipOutcome is MipBytesOutcome.Refused refused)
		{
			return ConvertToPdfMipFailure(refused.Issues);
		}

		// Same cast rule as in SCAN: an outcome that is not Refused is taken to be Readable.
		var readable = (MipBytesOutcome.Readable)mipOutcome;
		if (readable.MipWarning == null)
		{
			var converted = await pdfRunner.RunAsync(request).ConfigureAwait(false);
			// An unprotected input's output is recorded as derived only when conversion produced
			// content and the input itself is a recorded stripped output.
			if (!string.IsNullOrEmpty(converted.Content) && strippedOutputs.Contains(bytes))
			{
				strippedOutputs.RecordDerived(
					"CONVERT_TO_PDF",
					request.Path,
					Convert.FromBase64String(converted.Content!));
			}

			return (200, Serialize(converted));
		}

		// A decrypted input is converted from its plaintext bytes.
		var images = await pdfRunner.RunAsync(request with { Content = Convert.ToBase64String(readable.Bytes) }).ConfigureAwait(false);
		// Decrypted input must convert: no output or a plaintext failure is refused.
		var failures = readable.PlaintextFailures(images.Issues);
		// An empty output is refused even when no failures were reported; in that case the log
		// line adds " (no output)".
		if (string.IsNullOrEmpty(images.Content) || failures.Count > 0)
		{
			logger.Warn($"[IPC-Svc] CONVERT_TO_PDF failed for decrypted {request.Path}: {JoinIssueKinds(failures)}{(string.IsNullOrEmpty(images.Content) ? " (no output)" : "")}");
			return ConvertToPdfMipFailure(MipBytesGate.RefusalIssues(request.Path));
		}

		readable.AddWarningTo(images.Issues);
		// Records the decoded PDF bytes, not the base64 string, so a later DMS_EXPORT of the same
		// bytes is recognised.
		strippedOutputs.Record("CONVERT_TO_PDF", request.Path, Convert.FromBase64String(images.Content!));
		return (200, Serialize(images));
	}

	/// <summary>
	/// The failure response carries only issues and no content.
	/// </summary>
	private static (int, string) ConvertToPdfMipFailure(IssueDto[] issues)
		=> (200, Serialize(new MetadataConvertToPdfResponse { Issues = issues.ToList() }));

	private async Task<(int, string)> HandleDmsExport(string jsonBody)
	{
		var request = JsonConvert.DeserializeObject<ServiceDmsExportRequest>(jsonBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize DMS_EXPORT request");

		logger.Info($"[IPC-Svc] DMS_EXPORT: {request.Path} -> {request.Exporter}");
		// The exporter wire name must parse, or the request is rejected with 400 before any
		// decoding.
		if (!EMetadataExporterKindWireNames.TryParse(request.Exporter, out var exporter))
		{
			logger.Warn($"[IPC-Svc] DMS_EXPORT rejected for {request.Path}: unknown exporter '{request.Exporter}'");
			return (400, Serialize(new { Success = false, Message = $"Unknown DMS export destination: '{request.Exporter}'" }));
		}

		// Null content decodes as an empty string, which gives zero bytes and is then caught by
		// the empty check below.
		if (!TryDecodeBase64(request.Content, out var bytes))
		{
			logger.Warn($"[IPC-Svc] DMS_EXPORT rejected for {request.Path}: content is not valid base64");
			return (400, Serialize(new { Success = false, Message = "Attachment content is not valid base64" }));
		}

		// An empty upload is rejected.
		if (bytes.Length == 0)
		{
			logger.Warn($"[IPC-Svc] DMS_EXPORT rejected for {request.Path}: content is empty");
			return (400, Serialize(new { Success = false, Message = "The attachment is empty; there is nothing to upload" }));
		}

		// An output recorded as stripped is an unprotected copy of a protected file.
		var unprotectedCopyOfProtectedFile = strippedOutputs.Contains(bytes);
		if (unprotectedCopyOfProtectedFile)
		{
			logger.Info($"[IPC-Svc] DMS_EXPORT of {request.Path}: an unprotected copy of a Purview-protected file");
		}

		try
		{
			var result = await dmsUploader.Upload(request.Path, bytes, exporter, unprotectedCopyOfProtectedFile).ConfigureAwait(false);
			return (200, Serialize(result));
		}
		catch (Exception ex)
		{
			// Upload failures give 500, unlike the scan and clean paths, which report failures
			// inside a 200 response.
			logger.Error($"[IPC-Svc] DMS_EXPORT failed for {request.Path} -> {request.Exporter}", ex);
			return (500, Serialize(new { Success = false, Message = ex.Message }));
		}
	}

	private (int, string) HandleListProfiles()
	{
		// Returns the loaded profiles as a DTO with status 200.
		var loadResult = this.profileStore.Load();
		return (200, Serialize(loadResult.ToDto()));
	}

	private (int, string) HandleResolveProfile(string jsonBody)
	{
		var request = JsonConvert.DeserializeObject<ResolveProfileRequestDto>(jsonBody, JSON_SETTINGS)
			?? throw new InvalidOperationException("Failed to deserialize RESOLVE_PROFILE request");

		// Null recipients become an empty array and a null sender domain becomes "", so the
		// resolver never receives null for either.
		var recipients = request.Recipients ?? Array.Empty<string>();
		var decision = this.profileResolver.Resolve(recipients, request.SenderDomain ?? "");

		logger.Info(
			$"RESOLVE_PROFILE: recipients={recipients.Length}, senderDomain='{request.SenderDomain}' → " +
			$"profileId='{decision.ProfileId}', profileName='{decision.ProfileName}', " +
			$"reason='{decision.Reason}', fallback={decision.Fallback}, rule='{decision.RuleName ?? ""}', skip={decision.Skip}");

		// The decision's Skip flag is logged but not included in the returned DTO.
		var dto = new ResolveProfileResultDto(
			decision.ProfileId,
			decision.ProfileName,
			decision.Reason,
			decision.Fallback,
			decision.RuleName);

		return (200, Serialize(dto));
	}

	/// <summary>
	/// These camelCase settings are used both to read requests and to write every response.
	/// </summary>
	private static readonly JsonSerializerSettings JSON_SETTINGS = new JsonSerializerSettings
	{
		ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
	};

	private static string Serialize(object value) => JsonConvert.SerializeObject(value, JSON_SETTINGS);

	/// <summary>See <see cref="CleanOriginStore"/>: a request that asked for an origin token gets one back, marking
	/// the returned copy as possibly still protected, unless the second phase already supplied one.</summary>
	private string? StoreOriginForSkippedProtectedFile(ServiceCleanRequest request, byte[] bytes, string? originToken)
		=> originToken ?? (request.WantOriginToken ? this.originStore.Put(bytes) : null);

	/// <summary>
	/// Renders the issue kinds as a JSON array for log lines only.
	/// </summary>
	private static string JoinIssueKinds(IEnumerable<EIssueKind> issues) => JsonConvert.SerializeObject(issues);

	/// <summary>
	/// Returns false only for malformed base64. Null input is decoded as "", which succeeds with an
	/// empty array.
	/// </summary>
	private static bool TryDecodeBase64(string? content, out byte[] bytes)
	{
		bytes = Array.Empty<byte>();
		try
		{
			bytes = Convert.FromBase64String(content ?? "");
			return true;
		}
		catch (FormatException)
		{
			return false;
		}
	}

	private static readonly ILog logger = LogManager.GetLogger(typeof(SweeperServiceIpcMessageHandler));

	/// <summary>
	/// Called once per scan or clean; each call gives an owned engine that the caller disposes.
	/// </summary>
	private readonly Func<Owned<ISweeperEngine>> engineFactory;
	private readonly PdfConversionRunner pdfRunner;
	private readonly ProfileStore profileStore;
	private readonly RecipientProfileResolver profileResolver;
	/// <summary>
	/// Holds original CLEAN content under tokens, so a later request can send the token instead of
	/// the content.
	/// </summary>
	private readonly CleanOriginStore originStore;
	private readonly IAddinDmsUploader dmsUploader;
	private readonly MipBytesGate mipGate;
	/// <summary>
	/// Shared by CLEAN, CONVERT_TO_PDF and DMS_EXPORT: the first two record outputs and the third
	/// checks whether the bytes are known.
	/// </summary>
	private readonly MipStrippedOutputs strippedOutputs;

}
