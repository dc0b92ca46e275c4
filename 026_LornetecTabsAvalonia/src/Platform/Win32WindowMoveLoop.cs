using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// The Windows move loop: the system's own held-caption move (WM_SYSCOMMAND SC_MOVE), which runs
/// modally until the button is released. A timer inside the loop reports the cursor for each move;
/// <see cref="Cancel"/> ends the loop with WM_CANCELMODE. Created only behind an
/// <see cref="OperatingSystem.IsWindows"/> check.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class Win32WindowMoveLoop : IWindowMoveLoop
{
    private const uint WmSysCommand = 0x0112;
    private const uint WmCancelMode = 0x001F;
    private const int ScMove = 0xF010;
    private const int HtCaption = 0x0002;
    private const int VkLButton = 0x01;
    private const uint PollIntervalMs = 15;
    private static readonly UIntPtr PollTimerId = new(0x7AB5);

    private IntPtr _activeWindow;
    private bool _cancelRequested;
    private Action<PixelPoint>? _onMoved;
    private PixelPoint? _lastReported;
    // Held in a field so the native timer never calls a collected delegate.
    private readonly TimerProc _poll;

    public Win32WindowMoveLoop()
    {
        _poll = OnPoll;
    }

    private delegate void TimerProc(IntPtr hwnd, uint message, UIntPtr id, uint time);

    public bool IsSupported => true;

    public MoveLoopOutcome Run(Window window, Action<PixelPoint> onMoved)
    {
        // One loop at a time: a loop is modal, so a second request can only come from inside it.
        if (_activeWindow != IntPtr.Zero)
        {
            return MoveLoopOutcome.NotStarted;
        }

        var hwnd = window.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
        // The system loop follows a held button; with the button up there is no gesture to carry on.
        if (hwnd == IntPtr.Zero || !IsLeftButtonDown() || !GetCursorPos(out var start))
        {
            return MoveLoopOutcome.NotStarted;
        }

        _activeWindow = hwnd;
        _cancelRequested = false;
        _onMoved = onMoved;
        _lastReported = null;
        var timer = SetTimer(hwnd, PollTimerId, PollIntervalMs, _poll);
        try
        {
            // The loop takes the pointer from whoever holds it.
            ReleaseCapture();
            SendMessage(hwnd, WmSysCommand, ScMove | HtCaption, PackPoint(start));
        }
        catch (Exception)
        {
            return MoveLoopOutcome.Aborted;
        }
        finally
        {
            if (timer != UIntPtr.Zero)
            {
                KillTimer(hwnd, PollTimerId);
            }

            _activeWindow = IntPtr.Zero;
            _onMoved = null;
        }

        if (_cancelRequested)
        {
            return MoveLoopOutcome.Cancelled;
        }

        // The loop ends on release; one that ended with the button still held was interrupted
        // (Escape, or the system taking the capture).
        return IsLeftButtonDown() ? MoveLoopOutcome.Aborted : MoveLoopOutcome.Completed;
    }

    public void Cancel(Window window)
    {
        var hwnd = window.TryGetPlatformHandle()?.Handle ?? IntPtr.Zero;
        if (_activeWindow == IntPtr.Zero || hwnd != _activeWindow)
        {
            return;
        }

        _cancelRequested = true;
        SendMessage(hwnd, WmCancelMode, IntPtr.Zero, IntPtr.Zero);
    }

    private void OnPoll(IntPtr hwnd, uint message, UIntPtr id, uint time)
    {
        if (_onMoved is not { } onMoved || !GetCursorPos(out var point))
        {
            return;
        }

        // Only a cursor that moved is reported.
        var screen = new PixelPoint(point.X, point.Y);
        if (_lastReported == screen)
        {
            return;
        }

        _lastReported = screen;
        onMoved(screen);
    }

    private static bool IsLeftButtonDown() => (GetAsyncKeyState(VkLButton) & 0x8000) != 0;

    private static IntPtr PackPoint(NativePoint point) =>
        ((point.Y & 0xFFFF) << 16) | (point.X & 0xFFFF);

    [StructLayout(LayoutKind.Sequential)]
    private struct NativePoint
    {
        public int X;
        public int Y;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetCursorPos(out NativePoint point);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int key);

    [DllImport("user32.dll")]
    private static extern UIntPtr SetTimer(IntPtr hwnd, UIntPtr id, uint elapse, TimerProc callback);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool KillTimer(IntPtr hwnd, UIntPtr id);
}
