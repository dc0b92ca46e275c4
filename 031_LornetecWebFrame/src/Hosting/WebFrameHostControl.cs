using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using CefSharp;
using CefSharp.WinForms;
using log4net;
using WinKeyModifiers = System.Windows.Forms.Keys;

namespace Lornetec.WebFrame.Hosting;

public class WebFrameHostControl : UserControl, IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WebFrameHostControl));

    private readonly WindowsFormsHost _windowsFormsHost;
    private bool _isDisposed;
    
    private readonly IWebFrameHost _host;

    public WebFrameHostControl(IWebFrameHost host)
    {
        this._windowsFormsHost = new WindowsFormsHost();

        this._host = host;
        
        base.Content = this._windowsFormsHost;
        this._windowsFormsHost.Margin = new Thickness(2, 0, 2, 2);
        
        this._windowsFormsHost.Child = host.Form;
        
        PreviewKeyDown += OnPreviewKeyDown;
        PreviewKeyUp += OnPreviewKeyUp;
    }
    
    public IWebFrameHost Host => _host;
    
    /// <summary>
    /// WPF fires <c>KeyDown</c> with <c>Key.System</c> regardless of which key triggered an
    /// <c>SYSKEYDOWN</c> (Alt+;, F10, Alt+Tab...). <see cref="KeyEventArgs.SystemKey"/> holds the
    /// real key in that case. Normal or extended key events already give us the right value in
    /// <see cref="KeyEventArgs.Key"/>.
    /// </summary>
    private static Key ResolveRealKey(KeyEventArgs e)
        => e.Key == Key.System ? e.SystemKey : e.Key;
    
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // if we're in the webview, let it handle its own keys natively - we don't need to forward them to the app
        if (_windowsFormsHost.Child?.ContainsFocus == true)
            return;

        // Only RawKeyDown is synthesised here, with no Char event, so forwarded keys do not insert
        // text in the page.
        ForwardKeyToCef(e, KeyEventType.RawKeyDown);
    }

    private void OnPreviewKeyUp(object sender, KeyEventArgs e)
    {
        // if we're in the webview, let it handle its own keys natively - we don't need to forward them to the app
        if (_windowsFormsHost.Child?.ContainsFocus == true)
            return;
        
        // is this something we should forward to the caller?
        var key = (WinKeyModifiers)KeyInterop.VirtualKeyFromKey(ResolveRealKey(e));
        // Modifier state is read from the keyboard at release time, so releasing Ctrl itself
        // reports isControl as false.
        var isControl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        var isShift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
        var isAlt = (Keyboard.Modifiers & ModifierKeys.Alt) != 0;

        // A true result from the host marks the event handled, which stops WPF routing and skips
        // the KeyUp forward to CEF; a null HandleKey counts as not handled.
        if (_host.HandleKey?.Invoke(key, isControl, isAlt, isShift, false) == true)
        {
            e.Handled = true;
            return;
        }
        
        ForwardKeyToCef(e, KeyEventType.KeyUp);
    }

    private void ForwardKeyToCef(KeyEventArgs e, KeyEventType type)
    {
        try
        {   
            // Forwarding needs the concrete ApplicationBrowserForm to reach the CEF browser host;
            // any other form type, or a browser not yet created, leaves host null and the key is
            // dropped.
            var form = _host.Form as ApplicationBrowserForm;
            var host = form?.Browser?.GetBrowser()?.GetHost();
            
            if (host is null)
                return;

            var cefKeyEvent = new CefSharp.KeyEvent
            {
                WindowsKeyCode = KeyInterop.VirtualKeyFromKey(ResolveRealKey(e)),
                NativeKeyCode = 0,
                Type = type,
                Modifiers = GetCefModifiers()
            };

            host.SendKeyEvent(cefKeyEvent);
        }
        catch (Exception ex)
        {
            // Forwarding failures are logged at debug level and swallowed so a key press never
            // throws out of the WPF input handler.
            Log.Debug("Failed to forward key event to CefSharp: " + ex.Message);
        }
    }

    /// <summary>
    /// Maps the currently pressed WPF modifier keys to the <see cref="CefEventFlags"/> equivalents
    /// expected by CefSharp when sending synthetic key events.
    /// </summary>
    private static CefEventFlags GetCefModifiers()
    {
        var flags = CefEventFlags.None;
        var modifiers = Keyboard.Modifiers;

        if ((modifiers & ModifierKeys.Shift) != 0)
            flags |= CefEventFlags.ShiftDown;
        if ((modifiers & ModifierKeys.Control) != 0)
            flags |= CefEventFlags.ControlDown;
        if ((modifiers & ModifierKeys.Alt) != 0)
            flags |= CefEventFlags.AltDown;

        return flags;
    }
    
    public void Dispose()
    {
        // Finalization is suppressed before the guard, so repeated Dispose calls stay harmless.
        GC.SuppressFinalize(this);

        if (_isDisposed)
            return;

        _isDisposed = true;

        PreviewKeyDown -= OnPreviewKeyDown;
        PreviewKeyUp -= OnPreviewKeyUp;

        // Disposing the host also tears down the hosted Windows Forms child.
        _windowsFormsHost.Dispose();
    }
}
