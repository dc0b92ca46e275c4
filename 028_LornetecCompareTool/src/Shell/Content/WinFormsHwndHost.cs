using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Platform;
using ElraVan.Hosting.Avalonia;
using Forms = System.Windows.Forms;
using Size = System.Drawing.Size;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// Hosts a WinForms control (a browser form, usually) in an Avalonia window as a child HWND. Parking
/// moves the control under a hidden window, so it survives its host leaving the visual tree and can be
/// attached again.
/// </summary>
internal sealed class WinFormsHwndHost : NativeControlHost, INativeContentHost, IDisposable
{
    private const uint GaParent = 1;
    private const uint SwpNoSize = 0x0001;
    private const uint SwpNoMove = 0x0002;
    private const uint SwpNoActivate = 0x0010;
    private static readonly nint HwndBottom = 1;

    private static Forms.Form? sParkingWindow;

    private readonly string mName;
    private readonly Forms.Control? mForm;
    private readonly Action<string> mLog;
    private readonly Action<string, Exception> mLogError;
    private readonly Func<IntPtr>? mHandle;
    private readonly Action? mFocus;
    private bool mDetached;

    /// <param name="name">Diagnostic label put in front of every log line.</param>
    /// <param name="form">The control to host; a host without one shows nothing.</param>
    /// <param name="log">Diagnostic breadcrumbs.</param>
    /// <param name="logError">Failures.</param>
    /// <param name="handle">The window that really holds the content (e.g. the browser's own); null to use the control's.</param>
    /// <param name="focus">Focuses the content; null to focus the control.</param>
    public WinFormsHwndHost(string name, Forms.Control? form, Action<string> log, Action<string, Exception> logError,
        Func<IntPtr>? handle, Action? focus)
    {
        mName = name;
        mForm = form;
        mLog = log;
        mLogError = logError;
        mHandle = handle;
        mFocus = focus;
    }

    /// <summary>Whether the control sits under the hidden parking window rather than under an Avalonia host.</summary>
    public bool IsParked { get; private set; } = true;

    public nint DiagnosticHwnd
    {
        get
        {
            IntPtr content = mHandle?.Invoke() ?? IntPtr.Zero;

            if (content != IntPtr.Zero)
            {
                return content;
            }

            // Reading Handle before creation would create it.
            return mForm is { IsHandleCreated: true } ? mForm.Handle : IntPtr.Zero;
        }
    }

    public void Park()
    {
        if (mForm is not { IsHandleCreated: true } || IsParked)
        {
            return;
        }

        // Counted as parked even if reparenting fails; CreateNativeControlCore clears it again.
        IsParked = true;
        nint parking = ParkingHwnd();

        if (SetParent(mForm.Handle, parking) == IntPtr.Zero)
        {
            int error = Marshal.GetLastWin32Error();
            mLogError($"[{mName}] park: SetParent failed err={error}", new Win32Exception(error));
            return;
        }

        mLog($"[{mName}] parked");
    }

    public void Detach()
    {
        Park();
        mDetached = true;
        mLog($"[{mName}] detached");
    }

    public void Dispose()
    {
        Detach();
    }

    public void FocusContent()
    {
        if (mFocus is not null)
        {
            mFocus();
        }
        else
        {
            mForm?.Focus();
        }

        mLog($"[{mName}] focus requested");
    }

    public bool SendToBack()
    {
        if (mForm is not { IsHandleCreated: true } || IsParked)
        {
            return false;
        }

        // The z-order of the Avalonia holder window is changed, not that of the control itself.
        nint holder = GetAncestor(mForm.Handle, GaParent);

        if (SetWindowPos(holder, HwndBottom, 0, 0, 0, 0, SwpNoSize | SwpNoMove | SwpNoActivate))
        {
            return true;
        }

        int error = Marshal.GetLastWin32Error();
        mLogError($"[{mName}] holder to back: SetWindowPos failed err={error}", new Win32Exception(error));
        return false;
    }

    public bool TryApplyInitialSize(Size size)
    {
        // Once the window exists its size comes from layout.
        if (mForm is null || mForm.IsHandleCreated || mDetached)
        {
            return false;
        }

        mForm.Size = size;
        return true;
    }

    public bool NotifyWhenRendered(Action onRendered)
    {
        ArgumentNullException.ThrowIfNull(onRendered);

        if (mForm is not { IsHandleCreated: true } || IsParked)
        {
            return false;
        }

        // Update paints what is invalid now; the callback runs once that paint is done.
        mForm.Update();
        mForm.BeginInvoke(onRendered);
        return true;
    }

    protected override IPlatformHandle CreateNativeControlCore(IPlatformHandle parent)
    {
        ArgumentNullException.ThrowIfNull(parent);

        if (mDetached)
        {
            throw new InvalidOperationException($"{mName}: host released; it cannot be re-attached");
        }

        if (mForm is null)
        {
            return base.CreateNativeControlCore(parent);
        }

        if (mForm is Forms.Form { TopLevel: true } topLevel)
        {
            // A form can only live under another window as a child, without its frame.
            topLevel.TopLevel = false;
            topLevel.FormBorderStyle = Forms.FormBorderStyle.None;
        }

        if (SetParent(mForm.Handle, parent.Handle) == IntPtr.Zero)
        {
            int error = Marshal.GetLastWin32Error();
            mLogError($"[{mName}] attach: SetParent failed err={error}", new Win32Exception(error));
        }

        mForm.Visible = true;
        IsParked = false;
        mLog($"[{mName}] attached");
        return new PlatformHandle(mForm.Handle, "HWND");
    }

    protected override void DestroyNativeControlCore(IPlatformHandle control)
    {
        // Avalonia destroying its handle only parks the control, so it can be attached again.
        if (mForm is null)
        {
            base.DestroyNativeControlCore(control);
            return;
        }

        Park();
    }

    private static nint ParkingHwnd()
    {
        // Shared by every host of the process and never disposed.
        sParkingWindow ??= new Forms.Form
        {
            ShowInTaskbar = false,
            FormBorderStyle = Forms.FormBorderStyle.None,
            StartPosition = Forms.FormStartPosition.Manual,
            Location = new System.Drawing.Point(-32000, -32000),
            Size = new Size(1, 1)
        };

        return sParkingWindow.Handle;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetParent(IntPtr child, IntPtr newParent);

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint hwnd, uint flags);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWindowPos(nint hwnd, nint insertAfter, int x, int y, int cx, int cy, uint flags);
}
