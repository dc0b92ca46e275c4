using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using log4net;
using Xilium.CefGlue;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Shows <c>&lt;input type="file"&gt;</c> requests with the host's native file dialog.
///
/// <para>
/// Claiming <see cref="OnFileDialog"/> routes the request through Avalonia's
/// <see cref="IStorageProvider"/> instead of CEF's own dialog, and hands the chosen
/// paths back through the callback.
/// </para>
/// <para>
/// The <see cref="CefFileDialogCallback"/> handle is single-use: it is settled exactly
/// once, under a <c>using</c> block, after the picker closes. See
/// <see cref="ShowOpenDialogAsync"/>.
/// </para>
/// <para>
/// The picker is shown through <see cref="Avalonia.Threading.Dispatcher.UIThread"/>; if
/// the request cannot be posted there, CEF's own dialog is used instead.
/// </para>
/// </summary>
internal sealed class CleanFileDialogHandler : DialogHandler
{
	private static readonly ILog Log =
		LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	private const string CompatibleFilesLabel = "Compatible Files";

	private static readonly char[] ExtensionSeparators = { ';', ',', ' ' };

	private static readonly FileDialogFilter AllFilesFilter = new(
		"All Files (*.*)",
		new[] { "*.*" });

	protected override bool OnFileDialog(
		CefBrowser browser,
		CefFileDialogMode mode,
		string title,
		string defaultFilePath,
		string[] acceptFilters,
		CefFileDialogCallback callback)
	{
		// Directory and save dialogs are left to CEF.
		if (mode != CefFileDialogMode.Open && mode != CefFileDialogMode.OpenMultiple)
			return false;

		var filters = BuildFilters(acceptFilters);
		// When no filter carried a recognised extension, CEF shows its own dialog instead of an
		// unfiltered native picker.
		if (filters.Count == 0)
			return false;

		var allowMultiple = mode == CefFileDialogMode.OpenMultiple;

		// Show the picker on the UI thread; a rejected post falls back to CEF's dialog.
		try
		{
			// Post only queues the work; returning true below tells CEF the request is claimed,
			// and the callback is then settled later by ShowOpenDialogAsync on the UI thread.
			Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
				await ShowOpenDialogAsync(title, filters, allowMultiple, callback));
		}
		catch (Exception ex)
		{
			Log.Warn("Could not marshal the file dialog to the UI thread; falling back to "
				+ "the CEF dialog", ex);
			return false;
		}

		return true;
	}

	/// <summary>
	/// Converts CEF's accept filters -- plain extensions such as <c>.txt</c>, or
	/// labelled sets such as <c>Label|.ext1;.ext2</c> -- into native picker filters.
	/// </summary>
	internal static IReadOnlyList<FileDialogFilter> BuildFilters(
		IReadOnlyList<string> acceptFilters)
	{
		// Per-filter buckets first -- the consolidated filter below is built from
		// recognised extensions only, but each CEF filter keeps its own entry
		// when more than one was recognised.
		var perFilter = new List<(string Label, List<string> Extensions)>();

		var seenFilterSets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var allExtensions = new List<string>();
		var seenExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// Splits an extension list into bare, lower-case extensions, skipping repeats.
		void AddExtensions(string source, List<string> target)
		{
			foreach (var token in source.Split(ExtensionSeparators, StringSplitOptions.RemoveEmptyEntries))
			{
				// Normalises "*.TXT", ".txt" and "txt" alike to "txt", so the repeat check below
				// and the set key match across spellings.
				var lc = token.Trim().TrimStart('*').TrimStart('.').ToLowerInvariant();
				if (lc.Length > 0 && !target.Contains(lc))
					target.Add(lc);
			}
		}

		foreach (var spec in acceptFilters ?? [])
		{
			var filter = spec?.Trim() ?? string.Empty;
			if (filter.Length == 0)
				continue;

			var extensions = new List<string>();
			string? label = null;

			var separator = filter.IndexOf('|');
			if (separator >= 0)
			{
				label = filter[..separator].Trim();
				AddExtensions(filter[(separator + 1)..], extensions);
			}
			else if (filter[0] == '.')
			{
				AddExtensions(filter, extensions);
			}

			// Two filters with the same extensions in the same order count as one, compared
			// case-insensitively; for example ".PDF" and "pdf|.pdf" keep only the first.
			if (extensions.Count == 0 || !seenFilterSets.Add(string.Join(";", extensions)))
				continue;

			// Without a label, the upper-cased extensions name the entry.
			var displayName = string.IsNullOrEmpty(label)
				? string.Join(", ", extensions.Select(e => e.ToUpperInvariant())) + " Files"
				: label;

			perFilter
				.Add((displayName, extensions));

			// HashSet.Add returns false on repeats, so each extension enters the combined list
			// once, in the order first seen.
			foreach (var extension in extensions.Where(seenExtensions.Add))
				allExtensions.Add(extension);
		}

		if (allExtensions.Count == 0)
			return [];

		// "Compatible Files" leads with every recognised extension; the individual
		// filter rows follow when there is more than one; "All Files" sits last.
		var filters = new List<FileDialogFilter> { CreateFilter(CompatibleFilesLabel, allExtensions) };
		// With a single recognised filter its own row would only repeat "Compatible Files", so the
		// rows appear only when there are two or more.
		if (perFilter.Count > 1)
			filters.AddRange(perFilter.Select(f => CreateFilter(f.Label, f.Extensions)));
		filters.Add(AllFilesFilter);
		return filters;
	}

	/// <summary>
	/// Builds one native filter from <paramref name="extensions"/>, listing its
	/// patterns after the label.
	/// </summary>
	private static FileDialogFilter CreateFilter(string label, IEnumerable<string> extensions)
	{
		var patterns = extensions
			.Select(e => "*." + e)
			.ToArray();
		// For example label "Word" with ["doc","docx"] gives "Word (*.doc;*.docx)" with patterns
		// "*.doc" and "*.docx".
		return new FileDialogFilter(label + " (" + string.Join(";", patterns) + ")", patterns);
	}

	/// <summary>
	/// Shows the picker, then settles the single-use callback exactly once: with the
	/// chosen paths, or as cancelled when nothing was chosen or the picker failed.
	/// </summary>
	private static async Task ShowOpenDialogAsync(
		string title,
		IReadOnlyList<FileDialogFilter> filters,
		bool allowMultiple,
		CefFileDialogCallback callback)
	{
		string[]? paths = null;
		try
		{
			// A throw from the picker is only logged; paths stays null and the callback is
			// cancelled below, so CEF is never left waiting.
			paths = await PickFilesAsync(title, filters, allowMultiple).ConfigureAwait(true);
		}
		catch (Exception ex)
		{
			Log.Error("Failed to show the file dialog", ex);
		}

		try
		{
			// The callback is disposed after Continue or Cancel, so each path through this block
			// settles it exactly once.
			using (callback)
			{
				if (paths is not null && paths.Length > 0)
				{
					callback.Continue(paths);
					return;
				}

				callback.Cancel();
			}
		}
		catch (Exception ex)
		{
			Log.Error("Failed to complete the file dialog callback", ex);
		}
	}

	/// <summary>
	/// Shows the native file picker for the current files-chooser request and
	/// returns the chosen paths, or <see langword="null"/> when no storage provider
	/// is available.
	/// </summary>
	private static async Task<string[]?> PickFilesAsync(
		string title,
		IReadOnlyList<FileDialogFilter> filters,
		bool allowMultiple)
	{
		var provider = ShellStorage.ResolveProvider("File selection");
		if (provider is null)
			return null;

		var results = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = string.IsNullOrEmpty(title) ? null : title,
			AllowMultiple = allowMultiple,
			FileTypeFilter = filters.Select(f => new FilePickerFileType(f.DisplayName)
			{
				Patterns = f.Patterns,
			}).ToList(),
		}).ConfigureAwait(true);

		// Picked items with no local path are dropped; if none remain the array is empty and the
		// caller cancels.
		return results
			.Select(f => f.TryGetLocalPath())
			.Where(p => !string.IsNullOrEmpty(p))
			.Select(p => p!)
			.ToArray();
	}

	internal readonly record struct FileDialogFilter(
		string DisplayName,
		IReadOnlyList<string> Patterns);
}
