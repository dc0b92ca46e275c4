using System.Windows;
using System.Windows.Forms;

using Avalonia.Controls;


namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// Avalonia-side contract for hosted native content. Layered on top of the surviving
/// <see cref="ITabContent"/> surface (Avalonia's <c>NativeControlHost.CreateNativeControlCore</c> hook
/// can cast the parent handle to <c>HWND</c> directly) so both the cs-list and (future) preview hosts
/// can share the same implementations.
/// </summary>
public interface INativeTabContent : IDisposable
{
	/// <summary>Logical tab/key/content name.</summary>
	string Name { get; }

	/// <summary>Owned root WinForms control. May be null until the first attach.</summary>
	System.Windows.Forms.Control? Form { get; }

	/// <summary>Owned root WPF element. May be null while the content is WinForms-only.</summary>
	FrameworkElement? Element { get; }

	/// <summary>
	/// <see langword="true"/> when the host should dispose the content on close; <see langword="false"/> to
	/// keep it warm across host lifetimes (the conventions, references, and preview wrappers all do).
	/// </summary>
	bool DisposeOnClose { get; }

	/// <summary>Avalonia-side <see cref="NativeControlHost"/> owning this content's <c>HWND</c>.</summary>
	NativeControlHost? Host { get; }

	/// <summary>
	/// Notifies the content that its <see cref="Host"/>'s window moved — e.g. across monitors. A content whose
	/// HWND caches per-monitor DPI re-asserts whatever it caches here.
	/// </summary>
	void NotifyHostMoved();

	/// <summary>Gives the embedded child control deterministic keyboard focus.</summary>
	void Focus();

	/// <summary>Clears the parent linkage so the content can move between hosts.</summary>
	void Park();

	/// <summary>Releases this content without disposing the inner control. Used when the host re-shows.</summary>
	void Release();

	/// <summary>
	/// Called (via <c>DispatcherTimer</c>) after a warm host becomes visible, when the content should repaint
	/// (e.g. WebView2's <c>Invalidate</c> after a vertical-position change).
	/// The retry runs once find put the control at its target rect.
	/// </summary>
	void OnBecameVisible()
	{
	}

	/// <summary>
	/// Called once per cold-mount after the WinForms content has been moved into Avalonia's
	/// <c>poWindowPos</c>-stamped host. Per the lifecycle note, WinForms latches a max-restore viewport for
	/// the lifetime of the parked content unless this hook forces the host to re-measure with correct DPI —
	/// implementations typically resize the WinForms control and call
	/// <c>Application.DoEvents</c> to drain the queued <c>WM_SIZE</c>.
	/// </summary>
	void OnPresented()
	{
	}

	/// <summary>
	/// <see langword="true"/> when the content needs to be hosted once on a physically-visible HWND before the
	/// host's first show, else its first page load collapses at scale 1.0 (the per-monitor DPI context attaches
	/// off <c>WS_VISIBLE</c>) and only re-rasterizes in place on a resize-without-move — the two-step blurry
	/// appearance reported for the content browsers. The host applies the window's opacity/offscreen hide and
	/// calls <see cref="OnFrameOnScreen"/>, which normally waits for the content to report loaded and then re-tiles its
	/// content <c>HWND</c> so the browser cannot be frozen mid-page; adopted controls carry their own
	/// readiness guard there.
	/// </summary>
	bool DefersFirstShow => false;

	/// <summary>
	/// Called once after the host window has been arranged, presented, and opened while its content is still
	/// hidden. Content may re-tile or report its real frame size here without exposing an unloaded browser
	/// surface; the host reveals the window as soon as those layout calls are queued.
	/// </summary>
	void OnFrameOnScreen()
	{
	}
}
