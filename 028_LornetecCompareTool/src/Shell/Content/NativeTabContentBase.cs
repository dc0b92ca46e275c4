using System;
using System.Windows;
using Avalonia.Controls;
using Lornetec.CompareTool.ComparisonDisplay;
using ElraVan.Hosting.Avalonia;
using Lornetec.WebFrame;
using log4net;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Lifecycle scaffolding shared by a tab's native content: the single <see cref="NativeControlHost"/> it uses,
/// and the Park/Release/dispose wiring. Derived classes supply the window to host
/// (<see cref="Form"/> and/or <see cref="Element"/>) and the host itself (<see cref="CreateHost"/>).
/// </summary>
internal abstract class NativeTabContentBase : INativeTabContent, IDisposable
{
    /// <summary>
    /// Created lazily by Host and kept for the object's life; Release detaches it but never clears
    /// it.
    /// </summary>
    private NativeControlHost? _host;
    private bool _disposed;

    protected NativeTabContentBase(string name, ILog log)
    {
        Name = name;
        Log = log;
    }

    public string Name { get; }

    public abstract TabKind Kind { get; }

    public abstract bool DisposeOnClose { get; }

    /// <summary>A view, or a bank of shared rendering resources that has nothing to show a user.</summary>
    public virtual string? KindLabel => null;

    public virtual System.Windows.Forms.Control? Form => null;

    public virtual FrameworkElement? Element => null;

    public virtual IWebFrameHost? BrowserHost => null;

    /// <summary>
    /// This content's single host. Created on first use and reused after every release.
    /// </summary>
    public NativeControlHost Host => _host ??= CreateHost();

    /// <summary>The shared native-content activation path.</summary>
    protected INativeContentHost? NativeHost => _host as INativeContentHost;

    public nint DiagnosticHwnd => NativeHost?.DiagnosticHwnd ?? IntPtr.Zero;

    protected ILog Log { get; }

    public virtual void NotifyHostMoved()
    {
        BrowserHost?.NotifyHostMoved();
    }

    /// <summary>Moves focus onto the hosted content.</summary>
    public void Focus() => NativeHost?.FocusContent();

    /// <summary>Called when the content becomes visible; tells the browser its host may have moved.</summary>
    public virtual void OnBecameVisible() => NotifyHostMoved();

    public virtual void OnPresented()
    {
    }

    public virtual bool DefersFirstShow => false;

    public virtual void OnFrameOnScreen()
    {
    }

    /// <summary>
    /// Parks this content's host off-screen.
    /// </summary>
    public void Park() => NativeHost?.Park();

    /// <summary>
    /// Detaches this content's host; the content itself is untouched.
    /// </summary>
    public void Release() => NativeHost?.Detach();

    public void Dispose()
    {
        // Repeated Dispose calls are no-ops.
        if (_disposed)
        {
            return;
        }

        // Set before teardown so a reentrant call during DisposeCore returns at once.
        _disposed = true;
        // The host is detached before derived teardown so the native window is no longer attached
        // when its content is disposed.
        Release();
        try
        {
            DisposeCore();
        }
        catch (Exception ex)
        {
            // A failing teardown is logged, not thrown, so closing a tab never fails on dispose.
            Log.Error($"[{Name}] dispose failed", ex);
        }
    }

    /// <summary>Derived teardown after the host has been released.</summary>
    protected virtual void DisposeCore()
    {
    }

    /// <summary>Creates the slot's one host; called once, on first use.</summary>
    protected abstract NativeControlHost CreateHost();

    protected void LogInfo(string message) => Log.Debug(message);

    protected void LogError(string message, Exception ex) => Log.Error(message, ex);
}
