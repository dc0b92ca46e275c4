using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.UI.Shell.Host.Imanage;

/// <summary>Sends an export to its iManage folder: a new version of the document when one of that name is already there, a new document when it isn't.</summary>
/// <remarks>
/// Documents are matched by name in the destination folder (<see cref="Named"/>). An existing document is only versioned when the
/// caller asked to overwrite; otherwise the send fails and names the document that is in the way.
/// </remarks>
public sealed class ImanageDestination : IDmsDestination
{
	private readonly IImanageClient imanage;

	public ImanageDestination(IImanageClient imanage) => this.imanage = imanage;

	public async Task<string> SendAsync(ExportDestinationDmsDto destination, string fileName, string path, bool overwrite, CancellationToken ct)
	{
		// Any system other than iManage has no folder here, so the send fails before the client is
		// called at all.
		var folder = FolderOf(destination) ?? throw new DestinationFailedException(fileName + ": no iManage folder to upload to");
		try
		{
			// Names match case-insensitively, so "Brief.docx" and "brief.docx" count as the same
			// document, and the first one listed is the one that gets versioned.
			var existing = Named(await imanage.ListAsync(folder).ConfigureAwait(false), fileName);
			if (existing != null && !overwrite)
				throw new DestinationFailedException($"{fileName} is already in {folder} as {existing.Id}");
			// The listing takes no token, so this is the only cancellation check before the upload
			// starts.
			ct.ThrowIfCancellationRequested();
			return existing != null
				? await imanage.UploadVersionAsync(existing.Id, fileName, path, ct).ConfigureAwait(false)
				: await imanage.UploadAsync(folder, fileName, path, ct).ConfigureAwait(false);
		}
		catch (ImanageException e)
		{
			// not our folder, not ours anymore, or the upload's rejected — named for the room to say.
			throw new DestinationFailedException(fileName + " not uploaded: " + e.Message, e);
		}
	}

	/// <summary>What's in the export's folder already, by name — the room's "already exists in this location" prompt.</summary>
	/// <remarks>
	/// Lists the same folder the export will upload into. It's the room's affordance, not a precondition of sending: an
	/// unreachable folder just prompts nothing.
	/// </remarks>
	public IReadOnlyList<string> Existing(ExportDestinationDmsDto destination, IReadOnlyList<string> fileNames)
	{
		// With no folder named, nothing is listed and nothing is prompted, even though a send
		// would upload into the workspace.
		var folder = destination.Folder.Length != 0 ? FolderOf(destination) : null;
		if (folder == null) return [];
		try
		{
			// This method is synchronous, so it blocks on the listing.
			var listed = imanage.ListAsync(folder).GetAwaiter().GetResult();
			return fileNames.Where(n => Named(listed, n) != null).ToArray();
		}
		catch (ImanageException e)
		{
			// no sending depends on this — the run replies with the upload's own verdict. Worth saying why the prompt missed.
			Log.Warn($"iManage: {folder} not listed for the export's preview\n{FailureCause.Of(e)}");
			return [];
		}
	}

	public Task<byte[]> FetchAsync(DmsSystem system, string documentId)
	{
		if (system != DmsSystem.Imanage)
			// this Shell's only room — an export can't name a workspace it can't reach; the room catches the throw.
			throw new BindQueryException("sourceUnreachable", new Dictionary<string, object?> { ["system"] = system.ToString() });
		// The download runs on the thread pool, and its failure becomes the same sign-in or
		// unreachable verdict as an intake read, keyed by the document id.
		return Task.Run(() => ImanageSources.Unreachable(() => imanage.DownloadAsync(documentId).GetAwaiter().GetResult(), documentId));
	}

	/// <summary>The container an iManage destination uploads into: its folder when one is named, otherwise its workspace.</summary>
	private static string? FolderOf(ExportDestinationDmsDto d)
		=> d.System == DmsSystem.Imanage ? d.Folder.Length > 0 ? d.Folder : d.WorkspaceId : null;

	/// <summary>
	/// When several listed names differ only by case, the first one wins.
	/// </summary>
	private static ImanageListedDocument? Named(IReadOnlyList<ImanageListedDocument> listed, string fileName)
		=> listed.FirstOrDefault(d => string.Equals(d.Name, fileName, System.StringComparison.OrdinalIgnoreCase));

	private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDestination));
}
