/*
 * Registers a system-wide key combination through user32 and routes the resulting hot-key messages
 * back to the matching instance's Action. All instances share one static table keyed by Id. The
 * first Register call creates that table and attaches a thread message filter, which looks up each
 * message's wParam in the table. Dispose unregisters the combination.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Lornetec.CompareTool;

public class HotKey : IDisposable
{
    /// <summary>
    /// Shared by every instance and null until the first Register call, so the message filter is
    /// attached only once.
    /// </summary>
    private static Dictionary<int, HotKey>? _dictHotKeyToCalBackProc;

    public const int WmHotKey = 0x0312;

    private bool _disposed;

    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

    public Key Key { get; private set; }
    public KeyModifier KeyModifiers { get; private set; }
    public Action<HotKey> Action { get; private set; }
    public int Id { get; set; }

    public HotKey(Key k, KeyModifier keyModifiers, Action<HotKey> action, bool register = true)
    {
        Key = k;
        KeyModifiers = keyModifiers;
        Action = action;
        if (register)
        {
            Register();
        }
    }

    public bool Register()
    {
        int virtualKeyCode = KeyInterop.VirtualKeyFromKey(Key);
        // Packs the modifiers above the 16-bit key code so each key/modifier pair gets its own Id,
        // e.g. key code 0x46 with modifier value 2 gives 0x20046.
        Id = virtualKeyCode + ((int)KeyModifiers * 0x10000);

        bool isRegistered = RegisterHotKey(IntPtr.Zero, Id, (uint)KeyModifiers, (uint)virtualKeyCode);
        if((_dictHotKeyToCalBackProc == null)) {
            _dictHotKeyToCalBackProc = [];
            ComponentDispatcher.ThreadFilterMessage += ComponentDispatcherThreadFilterMessage;
        }

        // Added even when RegisterHotKey returned false; Add throws if the same key and modifiers
        // are already in the table.
        _dictHotKeyToCalBackProc.Add(Id, this);
        return isRegistered;
    }

    public void Unregister()
    {
        if (_dictHotKeyToCalBackProc?.TryGetValue(Id, out _) == true)
        {
            UnregisterHotKey(IntPtr.Zero, Id);
        }
    }

    private static void ComponentDispatcherThreadFilterMessage(ref MSG msg, ref bool handled)
    {
        if (!handled)
        {
            if (msg.message == WmHotKey)
            {
                // For this message wParam carries the Id passed to RegisterHotKey; unknown Ids
                // leave the message unhandled.
                if (_dictHotKeyToCalBackProc!.TryGetValue((int)msg.wParam, out HotKey? hotKey))
                {
                    if (hotKey.Action != null)
                    {
                        hotKey.Action(hotKey);
                    }
                    handled = true;
                }
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                Unregister();
            }
            _disposed = true;
        }
    }
}
