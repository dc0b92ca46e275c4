using System.Diagnostics.CodeAnalysis;

namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// Reference-keyed store mapping logical tab keys to their wrapped <see cref="INativeTabContent"/> instance.
/// One store backs the cs-list manager and the preview host, so each provider's content survives folder/file
/// selection changes (the conventions content under <c>cs-list</c> declines to live in the strip; the
/// preview browsers + JSON Document tabs live in the preview manager's strip).
/// </summary>
public sealed class NativeContentStore
{
	private readonly Action<string>? _log;

	/// <summary>
	/// Keys compare by reference, so two equal-valued but distinct key objects map to separate
	/// contents; callers must reuse the same key instance.
	/// </summary>
	private readonly Dictionary<object, INativeTabContent> _contents =
		new(ReferenceEqualityComparer.Instance);

	/// <summary>
	/// Closing and pre-size flags use the same reference comparison as the content map, so they
	/// track exactly the keys it holds.
	/// </summary>
	private readonly HashSet<object> _closing = new(ReferenceEqualityComparer.Instance);
	private readonly HashSet<object> _preSized = new(ReferenceEqualityComparer.Instance);

	/// <param name="log">Optional low-level host logger.</param>
	public NativeContentStore(Action<string>? log = null)
	{
		_log = log;
	}

	/// <summary>Returns the existing content for <paramref name="key"/>, creating it on first access.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	/// <param name="factory">Content factory used on first creation.</param>
	public INativeTabContent GetOrCreate(object key, Func<INativeTabContent> factory)
	{
		ArgumentNullException.ThrowIfNull(factory);

		if (_contents.TryGetValue(key, out INativeTabContent? content))
		{
			return content;
		}

		// The factory runs only on a miss; if it throws, nothing is stored and the next call
		// retries.
		content = factory();
		_contents[key] = content;

		return content;
	}

	/// <summary>Returns <see langword="true"/> when content exists for the requested key.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	/// <param name="content">Existing content, if any.</param>
	public bool TryGet(object key, [NotNullWhen(true)] out INativeTabContent? content) =>
		_contents.TryGetValue(key, out content);

	/// <summary>Marks content as being closed so it can be disposed after its tab item is released.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	public void MarkClosing(object key)
	{
		_log?.Invoke($"store: '{key}' marked closing");
		// Marking is allowed for keys with no content; the flag then lingers until a Release or
		// Dispose on that key clears it.
		_closing.Add(key);
	}

	/// <summary>Returns whether a tab content key is being closed.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	public bool IsClosing(object key) => _closing.Contains(key);

	/// <summary>Claims pre-size for content once per keyed native host.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	public bool TryClaimPreSize(object key) => _preSized.Add(key);

	/// <summary>Releases content without native disposal and removes it from the store.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	public void Release(object key)
	{
		// Unknown or already-removed keys are ignored, so releasing twice is harmless.
		if (!TryTake(key, out INativeTabContent? content))
		{
			return;
		}

		_log?.Invoke($"store: '{key}' released");
		content.Release();
	}

	/// <summary>Disposes content that declares <see cref="INativeTabContent.DisposeOnClose"/> and removes it.</summary>
	/// <param name="key">Host-defined tab/content key.</param>
	public void Dispose(object key)
	{
		if (!TryTake(key, out INativeTabContent? content))
		{
			return;
		}

		// Contents that opt out of disposal are only released, keeping their native control alive.
		bool willDispose = content.DisposeOnClose;
		_log?.Invoke($"store: '{key}' {(willDispose ? "disposed" : "released")}");

		if (willDispose)
		{
			content.Dispose();
		}
		else
		{
			content.Release();
		}
	}

	private bool TryTake(object key, [NotNullWhen(true)] out INativeTabContent? content)
	{
		// Flags are cleared even when no content exists, so a later recreate under the same key
		// starts unclaimed and not closing.
		_closing.Remove(key);
		_preSized.Remove(key);

		return _contents.Remove(key, out content);
	}
}
