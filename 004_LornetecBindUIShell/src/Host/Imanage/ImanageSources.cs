using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.Bind.Engine;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Types;
using Lornetec.Dms.Imanage.Rest;
using log4net;

namespace Lornetec.Bind.UI.Shell.Host.Imanage;

/// <summary>
/// The iManage source intake for a Shell process — refs are iManage documents, read through the sign-in (<see cref="IImanageClient.DownloadAsync"/>).
/// Listing is a workspace's root when only the workspace is named; where a folder is named, that folder's listing
/// (with subfolders when asked, <see cref="NewSourceDmsWorkspaceDto.IncludeSubfolders"/>).
/// </summary>
/// <remarks>
/// iManage failures become the model's verdict: <c>"signInRequired"</c> when the client says a sign-in is needed, <c>"sourceUnreachable"</c> otherwise;
/// either carries the client's own message as the reason.
/// </remarks>
public sealed class ImanageSources : ISourceIntake
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageSources));

	private readonly IImanageClient imanage;

	public ImanageSources(IImanageClient imanage) => this.imanage = imanage;

	public IntakeListing List(NewSourceDto source, IReadOnlyList<string> library) => source switch
	{
		NewSourceFilesDto f => new(f.Files.Select(f => File(f.Name, f.Ref)).ToList()),
		NewSourceDmsWorkspaceDto dms => WorkspaceListing(dms),
		_ => throw new ArgumentOutOfRangeException(nameof(source), source.GetType().Name, "not an iManage source"),
	};

	private IntakeListing WorkspaceListing(NewSourceDmsWorkspaceDto dms)
	{
		// The system is checked before any call to the client.
		Imanage(dms.System);
		// the container to list: the named folder as-is, or the workspace — its root when only the workspace is named.
		string container = dms.Folder ?? dms.WorkspaceId;
		// The root-only flag is set only when no folder is named. A named folder is listed as the
		// client lists it.
		IReadOnlyList<ImanageListedDocument> listed = Unreachable(() => imanage.ListAsync(container, dms.Folder == null, dms.IncludeSubfolders).GetAwaiter().GetResult(), container);
		// The name filter runs before the type filter. For example, 10 listed, 3 left out by name
		// and 2 by type leaves 5 files.
		var named = listed.Where(d => SourceFiles.Named(dms.NameFilter, d.Name)).ToList();
		var files = named.Where(d => SourceFiles.Takes(dms.FileTypes, d.Name)).ToList();
		// say what the filters left behind, and which extensions the type filter skipped.
		Log.Info($"iManage source {container}: {listed.Count} listed, {listed.Count - named.Count} left out by name, {named.Count - files.Count} left out by type"
			+ (files.Count < named.Count ? " (" + string.Join(", ", named.Except(files).Select(d => Path.GetExtension(d.Name) is { Length: > 0 } e ? e : "no extension").Distinct()) + ")" : ""));
		// The second value counts only the files the type filter dropped (2 in the example above).
		// The edit date becomes the file's date.
		return new(files.Select(d => File(d.Name, new SourceRefDms { System = dms.System, Id = d.Id }) with { Date = d.EditDate }).ToList(), named.Count - files.Count);
	}

	/// <summary>The intake file for an iManage document — the read is <see cref="Unreachable"/>-guarded like the listing.</summary>
	private IntakeFile File(string name, SourceRef at)
	{
		if (at is not SourceRefDms dms)
			throw new ArgumentOutOfRangeException(nameof(at), at.GetType().Name, "not an iManage document");
		Imanage(dms.System);
		// The download is deferred until the file is read, so an unreachable document fails at the
		// read, not at the listing.
		return new(name, at, () => Unreachable(() => imanage.DownloadAsync(dms.Id).GetAwaiter().GetResult(), dms.Id));
	}

	/// <exception cref="BindQueryException">not an iManage system.</exception>
	private static void Imanage(DmsSystem system)
	{
		if (system != DmsSystem.Imanage)
			throw new BindQueryException("sourceUnreachable", new Dictionary<string, object?> { ["system"] = system.ToString() });
	}

	/// <summary>The iManage network boundary's guard: an <see cref="ImanageException"/> becomes a <see cref="BindQueryException"/> carrying the id and the client's message as its reason.</summary>
	internal static T Unreachable<T>(Func<T> call, string id)
	{
		try { return call(); }
		catch (ImanageException e)
		{
			// Sign-in detection depends only on the message starting with "signInRequired",
			// compared ordinally and case-sensitively.
			bool login = e.Message.StartsWith("signInRequired", StringComparison.Ordinal);
			throw new BindQueryException(login ? "signInRequired" : "sourceUnreachable", new Dictionary<string, object?> { ["id"] = id, ["reason"] = (object)e.Message });
		}
	}
}
