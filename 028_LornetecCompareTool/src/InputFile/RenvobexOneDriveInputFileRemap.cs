using System;
using System.Collections.Generic;
using log4net;
using Lornetec.CompareTool.Activation;
using Lornetec.Dms;
using Lornetec.Dms.Renvobex;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.SharePoint.Resolution;

namespace Lornetec.CompareTool.InputFile;

/// <summary>
/// Re-points Renvobex summary pack entries that ship a pre-resolved personal-OneDrive URL at
/// the native SharePoint resolver.
/// </summary>
/// <remarks>
/// Only version-less entries whose URL is on a personal host are considered, and only while the
/// SharePoint file source is licensed. A URL that no resolver claims, or whose resolution fails,
/// is left as it is for Renvobex to resolve.
/// </remarks>
public class RenvobexOneDriveInputFileRemap
{
	private static readonly ILog Log = LogManager.GetLogger(typeof(RenvobexOneDriveInputFileRemap));

	private readonly IInputResourceIdentifierResolverService resolverService;
	private readonly Func<LicensedFeatures> licensedFeatures;

	public RenvobexOneDriveInputFileRemap(IInputResourceIdentifierResolverService resolverService,
		Func<LicensedFeatures> licensedFeatures)
	{
		this.resolverService = resolverService;
		this.licensedFeatures = licensedFeatures;
	}

	/// <summary>Returns the file list with eligible entries swapped for the native descriptor.</summary>
	public List<IInputFile> Remap(IEnumerable<IInputFile> files)
	{
		var result = new List<IInputFile>();
		foreach (var file in files)
		{
			// Null means the entry is kept unchanged. Order and count of the input list are
			// preserved.
			IInputFile remapped = null;
			if (file is RenvobexFileDescriptor descriptor
				&& IsLegacyPersonalOneDriveEntry(descriptor))
				remapped = TryRemap(descriptor);

			result.Add(remapped ?? file);
		}
		return result;
	}

	private static bool IsLegacyPersonalOneDriveEntry(RenvobexFileDescriptor descriptor)
	{
		// Only entries with no version are considered; a versioned entry is never remapped.
		if (!string.IsNullOrEmpty(descriptor.Version))
			return false;

		// A missing or relative URL fails TryCreate and the entry is kept.
		return Uri.TryCreate(descriptor.Url, UriKind.Absolute, out var parsed)
			&& PersonalSiteUrl.IsPersonalHost(parsed);
	}

	private IInputFile TryRemap(RenvobexFileDescriptor descriptor)
	{
		// The license is read on every entry, so a change takes effect on the next call.
		if (!licensedFeatures().IsFileSourceEnabled(FileSource.SharePoint))
		{
			Log.Info($"SharePoint integration disabled; leaving personal OneDrive URL {descriptor.Url} with Renvobex");
			return null;
		}

		try
		{
			var resolved = resolverService.Resolve(descriptor.Url);
			if (resolved != null)
			{
				Log.Info($"Remapped Renvobex personal OneDrive entry {descriptor.Url} to {resolved.GetType().Name}");
				return resolved;
			}

			// No resolver claimed the URL; it stays with Renvobex.
			Log.Info($"No resolver claimed personal OneDrive URL {descriptor.Url}; leaving it with Renvobex");
			return null;
		}
		catch (OperationCanceledException)
		{
			// Cancellation is not swallowed as a remap failure; it stops the whole remap.
			throw;
		}
		catch (Exception e)
		{
			// A remap failure must not cost the comparison; the entry stays with Renvobex.
			Log.Warn($"Could not remap Renvobex personal OneDrive entry {descriptor.Url}; leaving it with Renvobex", e);
			return null;
		}
	}
}
