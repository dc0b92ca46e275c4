using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Shell.Platform;
using Lornetec.Sweeper.UI.Shell.Telemetry;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Uploads one attachment's bytes to a document management target.
///
/// <para>
/// This reuses the session export path rather than a parallel one: it stages the
/// bytes into the artefact registry exactly as a session upload would, then hands
/// the run to <see cref="MetadataExportHandler"/> with the exporter selected on the
/// request.
/// </para>
/// </summary>
internal sealed class AddinDmsUploader : IAddinDmsUploader
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(AddinDmsUploader));

	/// <summary>
	/// The upload targets this uploader accepts.
	/// </summary>
	internal static readonly IReadOnlyList<EMetadataExporterKind> SupportedTargets =
		DmsExporters.Targets;

	private readonly ArtefactRegistry _artefactRegistry;
	private readonly Lazy<IDmsExporter> _dmsExporter;
	private readonly Lazy<ILocalExporter> _localExporter;
	private readonly Lazy<IShellTelemetrySink> _telemetry;
	private readonly Lazy<IDesktopExportAnnouncer> _exportAnnouncer;
	private readonly Lazy<IPdfBundleWriter> _pdfBundleWriter;
	private readonly MipExportGate _mipGate;
	private readonly DmsExportGate _dmsGate;

	public AddinDmsUploader(
		ArtefactRegistry artefactRegistry,
		Lazy<IDmsExporter> dmsExporter,
		Lazy<ILocalExporter> localExporter,
		Lazy<IShellTelemetrySink> telemetry,
		Lazy<IDesktopExportAnnouncer> exportAnnouncer,
		Lazy<IPdfBundleWriter> pdfBundleWriter,
		MipExportGate mipGate,
		DmsExportGate dmsGate)
	{
		_artefactRegistry = artefactRegistry;
		_dmsExporter = dmsExporter;
		_localExporter = localExporter;
		_telemetry = telemetry;
		_exportAnnouncer = exportAnnouncer;
		_pdfBundleWriter = pdfBundleWriter;
		_mipGate = mipGate;
		_dmsGate = dmsGate;
	}

	/// <summary>
	/// Uploads one attachment's bytes to <paramref name="exporter"/>.
	///
	/// <para>
	/// The bytes are staged under an artefact handle and the run goes through the
	/// same <see cref="MetadataExportHandler"/> a session export uses, with a per-run
	/// journal that is disposed when the run settles. Once staged, the handle is
	/// abandoned on every exit so a failed upload does not leak a staged artefact.
	/// </para>
	/// </summary>
	public async Task<PostprocessedExportResponse> Upload(
		string path,
		byte[] bytes,
		EMetadataExporterKind exporter,
		bool protectionStripped = false)
	{
		// Unsupported targets and blank paths are refused before any handler is built or bytes are
		// staged, so these early exits leave nothing to abandon.
		if (!SupportedTargets.Contains(exporter))
			return MetadataExportHandler.Fail(
				$"{exporter} is not a supported DMS upload target.");
		if (string.IsNullOrWhiteSpace(path))
			return MetadataExportHandler.Fail("The attachment has no file name.");

		// The journal lives for the whole method, so it is disposed only after RunAsync has
		// settled, whether the run succeeded or threw.
		using var journal = new SessionActivityJournal();
		// A handler that cannot be constructed is reported as a failed upload.
		MetadataExportHandler handler;
		try
		{
			handler = new MetadataExportHandler(_artefactRegistry, _dmsExporter.Value,
				_localExporter.Value, _telemetry.Value, _exportAnnouncer.Value,
				_pdfBundleWriter.Value, journal, _mipGate,
				new Lornetec.Platform.Email.NoOpEmailExporter(), _dmsGate);
		}
		catch (System.Exception ex)
		{
			Log.Error($"DMS upload for {path} failed: the export path could not be "
				+ "started", ex);
			return MetadataExportHandler.Fail(
				"Document upload is not available. Please restart Lornetec Clean "
				+ "and try again.");
		}

		// Staging happens only after the handler exists; staging first would leave a handle behind
		// whenever construction fails, since the finally below would not yet be in scope.
		var handle = _artefactRegistry.StageBytes(
			path.ParseWindowsFriendly(),
			bytes,
			origin: null,
			protectionStripped: protectionStripped);
		try
		{
			var request = new PostprocessedExportRequest
			{
				Handles = { handle },
				Exporter = exporter,
				Bundle = EMetadataBundleKind.None,
				// The attachment was already gated, so the export line keeps its
				// MIP stage rather than bailing on a sensitivity prompt.
				ConfirmMipRemoval = protectionStripped,
			};

			// The progress callback is a no-op, so nothing reports progress for an attachment
			// upload.
			return await handler
				.RunAsync(request, (_, _, _) => { })
				.ConfigureAwait(false);
		}
		finally
		{
			// Runs on success, failure and exception alike, so the staged handle never outlives
			// this call.
			_artefactRegistry.Abandon(handle);
		}
	}
}
