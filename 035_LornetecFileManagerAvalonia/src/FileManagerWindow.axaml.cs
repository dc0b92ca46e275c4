using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using log4net;
using WebViewControl;

namespace Lornetec.FileManager.Avalonia
{
  /// <summary>
  /// The Avalonia WebFrame window: a single <see cref="WebView"/> that hosts the file manager page.
  /// </summary>
  public partial class FileManagerWindow : Window, IDisposable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(FileManagerWindow));

    private readonly AvaloniaFileManagerWindowViewModel m_viewModel;
    private bool m_isDisposed;

    public FileManagerWindow(AvaloniaFileManagerWindowViewModel viewModel)
    {
      InitializeComponent();

      DataContext = m_viewModel = viewModel;
      Title = viewModel.WindowTitle;
      viewModel.Owner = this;
      viewModel.CloseWindow += OnCloseWindow;

      Opened += OnWindowOpened;
    }

    public AvaloniaFileManagerWindowViewModel ViewModel
    {
      get { return m_viewModel; }
    }

    private void OnCloseWindow(object sender, EventArgs e)
    {
      Close();
    }

    private void OnWindowOpened(object sender, EventArgs e)
    {
      // Unsubscribing makes the web view attach only once, even if Opened is raised again.
      Opened -= OnWindowOpened;

      try
      {
        var webView = this.FindControl<WebView>("WebView")
          ?? throw new InvalidOperationException("WebView control missing");
        m_viewModel.AttachWebView(webView);
      }
      catch (Exception ex)
      {
        // The error is logged, not rethrown, so the window stays open without an attached page.
        Log.Fatal("Failed to initialize the file manager WebFrame host", ex);
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      // Dispose runs at most once, whether called here or earlier by the owner.
      Dispose();
      base.OnClosed(e);
    }

    public void Dispose()
    {
      if (m_isDisposed)
        return;
      m_isDisposed = true;

      m_viewModel.CloseWindow -= OnCloseWindow;
      m_viewModel.Owner = null;
      try
      {
        m_viewModel.Dispose();
      }
      catch (Exception ex)
      {
        Log.Warn("Disposing the file manager view model failed", ex);
      }

      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Brings an Avalonia window in front of its owner after it has been shown.
  /// </summary>
  public static class WindowSurfacing
  {
    private static readonly TimeSpan s_topmostDuration = TimeSpan.FromMilliseconds(400);

    public static void ShowInFront(Window window, Action show)
    {
      if (HostIsActive())
      {
        // One of the application's windows is already active, so the new window comes to the front on its own.
        show();
        return;
      }

      // True only when the window was not already topmost, so a caller's own Topmost setting is
      // never reset afterwards.
      bool wasTopmost = !window.Topmost;
      // The window is shown without taking focus; Topmost alone brings it in front.
      window.ShowActivated = false;
      window.Topmost = true;
      show();

      // Topmost is removed again so it does not hold the window above the host forever.
      if (wasTopmost)
        ReleaseTopmostOnceStable(window);
    }

    private static bool HostIsActive()
    {
      // Without a classic desktop lifetime this is false, so the topmost path runs.
      return Application.Current?.ApplicationLifetime
          is IClassicDesktopStyleApplicationLifetime { Windows: var windows }
        && windows.Any(window => window.IsActive);
    }

    // Releases Topmost after a short delay, unless the window has been closed by then.
    private static void ReleaseTopmostOnceStable(Window window)
    {
      bool isClosed = false;
      // The flag keeps the timer from touching Topmost on a window closed within the 400 ms.
      window.Closed += (_, _) => isClosed = true;

      DispatcherTimer.RunOnce(() =>
      {
        if (!isClosed)
          window.Topmost = false;
      }, s_topmostDuration);
    }
  }
}
