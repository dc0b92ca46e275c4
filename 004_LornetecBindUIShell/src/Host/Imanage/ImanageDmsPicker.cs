using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Dms.Avalonia.Imanage;
using Lornetec.Dms.Imanage;
using log4net;

namespace Lornetec.Bind.UI.Shell.Host.Imanage;

/// <summary>The iManage room's document and folder picker.</summary>
/// <remarks>A workspace is picked as its id and name; a folder keeps its workspace id and is named after both, with its own id as the folder.
/// <see cref="PickMatter"/> is the first <i>document</i> picked. Any other system's picker asked is a wiring bug.</remarks>
public sealed class ImanageDmsPicker : IDmsPicker
{
	private readonly IImanageClient imanage;

	public ImanageDmsPicker(IImanageClient imanage) => this.imanage = imanage;

	public async Task<IReadOnlyList<DmsPick>> Pick(DmsSystem system)
	{
		if (system != DmsSystem.Imanage) throw new System.InvalidOperationException("noDmsPicker");
		var selection = await imanage.PickAsync().ConfigureAwait(false);
		// Documents come before folders, which makes PickMatter's answer the first document
		// picked. The id includes the version, so a pick fixes that version.
		return selection.Documents.Select(d => (DmsPick)new DmsDocumentPick(d.OriginalFileName.ToString(), ImanageDocumentId.Of(d.Library, d.DocumentId, d.Version)))
			.Concat(selection.Folders.Select(FolderPickOf)).ToArray();
	}

	private static DmsFolderPick FolderPickOf(ImanageFolderSelection f)
		=> f.IsWorkspace
			? new(f.WorkspaceId, f.WorkspaceName)
			: new(f.WorkspaceId, f.WorkspaceName == f.Name ? f.Name : f.WorkspaceName + " / " + f.Name, f.Id);

	public async Task<DmsFolderPick?> PickFolder(DmsSystem system, string? at = null)
	{
		if (system != DmsSystem.Imanage) throw new System.InvalidOperationException("noDmsPicker");
		// Nothing picked gives null.
		if (await imanage.PickFolderAsync(at).ConfigureAwait(false) is not { } folder) return null;
		// The picked id serves as both the workspace id and the folder.
		return new(folder, await NameOf(folder).ConfigureAwait(false), folder);
	}

	/// <summary>The folder's display name — its profile's, and the <i>workspace's</i> name first when there is one (<c>"Case files / Evidence"</c>); the id's own when the profile can't be had.</summary>
	private async Task<string> NameOf(string folder)
	{
		try
		{
			var profile = await imanage.FolderAsync(folder).ConfigureAwait(false);
			return string.IsNullOrEmpty(profile.WorkspaceName) ? profile.Name : profile.WorkspaceName + " / " + profile.Name;
		}
		catch (ImanageException e)
		{
			// named by its id instead — but worth saying why.
			Log.Warn($"iManage: folder {folder} named by its id\n{FailureCause.Of(e)}");
			return folder;
		}
	}

	public async Task<DmsDocumentPick?> PickMatter(DmsSystem system)
		=> (await Pick(system).ConfigureAwait(false)).OfType<DmsDocumentPick>().FirstOrDefault();

	private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageDmsPicker));
}
