/*
 * Represents a Windows Forms key plus Ctrl, Alt and Shift flags as an immutable value with value
 * equality, so it can serve as a dictionary key. It also converts itself to display text, a WPF
 * KeyGesture or an Avalonia KeyGesture. Conversions to and from Avalonia go through WPF's
 * virtual-key mapping and match enum member names, so a key with no same-named member fails to
 * convert.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Lornetec.CompareTool.Keyboard;

/// <summary>
/// A key combination with its modifier state.
/// </summary>
public sealed class KeyCombination : IEquatable<KeyCombination>
{
    public Keys Key { get; }
    public bool Ctrl { get; }
    public bool Alt { get; }
    public bool Shift { get; }

    public KeyCombination(Keys key, bool ctrl = false, bool alt = false, bool shift = false)
    {
        Key = key;
        Ctrl = ctrl;
        Alt = alt;
        Shift = shift;
    }

    public bool Equals(KeyCombination? other)
    {
        if (other is null)
        {
            return false;
        }

        // Two combinations are equal only when the key and all three modifier flags match, so
        // Ctrl+A and Ctrl+Shift+A differ.
        return Key == other.Key
            && Ctrl == other.Ctrl
            && Alt == other.Alt
            && Shift == other.Shift;
    }

    public override bool Equals(object? obj)
    {
        return obj is KeyCombination other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Folds each flag into the key value with the multiply-by-397-and-XOR pattern, so equal
        // combinations hash equally; the multiplication wraps silently in an unchecked context.
        var hash = (int)Key;
        hash = (hash * 397) ^ Ctrl.GetHashCode();
        hash = (hash * 397) ^ Alt.GetHashCode();
        hash = (hash * 397) ^ Shift.GetHashCode();
        return hash;
    }

    public override string ToString()
    {
        var modifiers = new List<string>();
        if (Ctrl)
        {
            modifiers.Add("Ctrl");
        }
        if (Alt)
        {
            modifiers.Add("Alt");
        }
        if (Shift)
        {
            modifiers.Add("Shift");
        }

        // The key always comes after the modifiers, which are added in Ctrl, Alt, Shift order, so
        // Ctrl and Shift with Keys.S prints as Ctrl+Shift+S.
        modifiers.Add(Key.ToString());
        return string.Join("+", modifiers);
    }

    /// <summary>
    /// Converts this key combination to a WPF KeyGesture.
    /// </summary>
    public System.Windows.Input.KeyGesture ToKeyGesture()
    {
        var wpfKey = System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)Key);
        var modifiers = System.Windows.Input.ModifierKeys.None;
        if (Ctrl)
        {
            modifiers |= System.Windows.Input.ModifierKeys.Control;
        }
        if (Alt)
        {
            modifiers |= System.Windows.Input.ModifierKeys.Alt;
        }

        if (Shift)
        {
            modifiers |= System.Windows.Input.ModifierKeys.Shift;
        }

        return new System.Windows.Input.KeyGesture(wpfKey, modifiers);
    }

    /// <summary>
    /// Converts this key combination to an Avalonia KeyGesture.
    /// </summary>
    public Avalonia.Input.KeyGesture? ToAvaloniaKeyGesture()
    {
        var wpfKey = System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)Key);
        // Parsing is by name and case-sensitive; a WPF key whose name has no Avalonia counterpart
        // yields null instead of throwing.
        if (!Enum.TryParse<Avalonia.Input.Key>(wpfKey.ToString(), ignoreCase: false, out var avaloniaKey))
        {
            return null;
        }

        var modifiers = Avalonia.Input.KeyModifiers.None;
        if (Ctrl)
        {
            modifiers |= Avalonia.Input.KeyModifiers.Control;
        }

        if (Alt)
        {
            modifiers |= Avalonia.Input.KeyModifiers.Alt;
        }

        if (Shift)
        {
            modifiers |= Avalonia.Input.KeyModifiers.Shift;
        }

        return new Avalonia.Input.KeyGesture(avaloniaKey, modifiers);
    }

    /// <summary>
    /// Converts an Avalonia key to a Windows Forms key.
    /// </summary>
    public static bool TryToWinFormsKey(Avalonia.Input.Key key, out System.Windows.Forms.Keys winFormsKey)
    {
        // There might be a direct enum mapping, but keep this simple and reliable by going through WPF.
        if (Enum.TryParse<System.Windows.Input.Key>(key.ToString(), ignoreCase: false, out var wpfKey))
        {
            // The virtual-key code becomes the Keys value directly, since Keys values for plain
            // keys equal their virtual-key codes.
            winFormsKey = (System.Windows.Forms.Keys)System.Windows.Input.KeyInterop.VirtualKeyFromKey(wpfKey);
            return true;
        }

        // When the name does not match, the out value is Keys.None and the method returns false.
        winFormsKey = System.Windows.Forms.Keys.None;
        return false;
    }
}
