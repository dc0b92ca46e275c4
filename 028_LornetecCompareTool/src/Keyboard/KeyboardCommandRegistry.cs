using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;

namespace Lornetec.CompareTool.Keyboard;

/// <summary>
/// Registry that maps key combinations to commands.
/// </summary>
public class KeyboardCommandRegistry
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(KeyboardCommandRegistry));

    // A key up only ends a handled key down that happened within this time.
    private static readonly TimeSpan ChordTimeout = TimeSpan.FromSeconds(2);

    private readonly Dictionary<KeyCombination, KeyboardCommand> commands = new();
    private readonly object gate = new();

    private readonly TimeProvider time;

    // Keys whose down was handled, with the time handled. The key-up suppression uses this list
    // to learn that a press already ran. Entries expire after ChordTimeout, so the list stays bounded.
    private readonly Dictionary<Keys, long> handledKeyDowns = new();

    internal KeyboardCommandRegistry(TimeProvider time)
    {
        this.time = time;
    }

    /// <summary>
    /// Gets all registered commands.
    /// </summary>
    public IReadOnlyList<KeyValuePair<KeyCombination, KeyboardCommand>> Commands
    {
        get
        {
            lock (gate)
            {
                return commands.ToList();
            }
        }
    }

    /// <summary>
    /// Registers a keyboard command.
    /// </summary>
    /// <param name="keys">The key combination.</param>
    /// <param name="action">The action to execute.</param>
    /// <param name="shouldHandle">Optional predicate; when it returns false the shortcut is not
    /// handled so the key event bubbles up to the regular key-down handling.</param>
    /// <returns>An IDisposable for unregistration.</returns>
    public IDisposable Register(KeyCombination keys, Action action, Func<bool>? shouldHandle = null)
    {
        ArgumentNullException.ThrowIfNull(keys);
        ArgumentNullException.ThrowIfNull(action);

        lock (gate)
        {
            if (commands.ContainsKey(keys))
            {
                Log.Warn($"Overwriting existing keyboard shortcut: {keys}");
            }

            commands[keys] = new KeyboardCommand(action, shouldHandle);
            Log.Debug($"Registered keyboard shortcut: {keys}");
        }

        return new Disposable(this, keys);
    }

    /// <summary>
    /// Tries to handle a key-down event, returning true if a command was executed.
    /// The corresponding key-up must still reach <see cref="NoteKeyUp"/>, or
    /// <see cref="TryHandleKeyUp"/>, so that a later orphan key-up doesn't run a command again.
    /// </summary>
    /// <param name="keys">The key combination that was pressed.</param>
    /// <returns>True if a command was executed.</returns>
    public bool TryHandleKeyDown(KeyCombination keys)
    {
        ArgumentNullException.ThrowIfNull(keys);

        // The lookup, including the predicate call, runs outside the lock so a predicate never
        // runs while the gate is held.
        var command = GetHandledCommand(keys);

        lock (gate)
        {
            // Pruning on every key down keeps the handled list bounded even when key ups never
            // arrive.
            PruneExpiredHandledKeys();

            if (command is null)
            {
                // An unhandled key down reveals nothing about a pending orphan key up.
                handledKeyDowns.Remove(keys.Key);
            }
            else
            {
                // Remembered regardless of whether the action succeeds.
                handledKeyDowns[keys.Key] = time.GetTimestamp();
            }
        }

        if (command is null)
        {
            return false;
        }

        // The action runs after the lock is released, so it may register or unregister shortcuts
        // without deadlocking on the gate.
        ExecuteAction(keys, command);
        return true;
    }

    /// <summary>
    /// Tries to handle a key-up event, returning true if a command was executed.
    /// </summary>
    /// <param name="key">The key that was released.</param>
    /// <param name="ctrl">Whether Ctrl was pressed.</param>
    /// <param name="alt">Whether Alt was pressed.</param>
    /// <param name="shift">Whether Shift was pressed.</param>
    /// <param name="keyDownSeen">
    /// Whether a key-down for this key was delivered to the view. When false, a key up that ends
    /// a press already handled on key down is swallowed.
    /// </param>
    /// <returns>True if the key up should be suppressed (not passed to the view).</returns>
    public bool TryHandleKeyUp(Keys key, bool ctrl, bool alt, bool shift, bool keyDownSeen = false)
    {
        var keys = new KeyCombination(key, ctrl, alt, shift);

        // A key down the view saw means this key up ends a normal press, so any remembered handled
        // down is only cleared and the key up may still run its own command.
        if (keyDownSeen)
        {
            ConsumeHandledKeyDown(key);
        }
        else if (ConsumeHandledKeyDown(key))
        {
            Log.Debug($"Key up {keys} ends a press that already ran on key down; swallowing it.");
            return true;
        }

        // A key up that ends no handled press is treated as a shortcut of its own; the modifier
        // state comes from the key up itself.
        var command = GetHandledCommand(keys);
        if (command is null)
        {
            return false;
        }

        ExecuteAction(keys, command);
        return true;
    }

    /// <summary>
    /// Records a key-up that was passed to the view, so a handled key down for the key is forgotten.
    /// </summary>
    public void NoteKeyUp(Keys key)
    {
        ConsumeHandledKeyDown(key);
    }

    /// <summary>
    /// Returns true when the key's down ran a shortcut recently enough to be the one this key-up ends.
    /// </summary>
    private bool ConsumeHandledKeyDown(Keys key)
    {
        lock (gate)
        {
            // The entry is removed even when expired, so a stale down never suppresses a later key
            // up. Only the key is tracked, not modifiers, so releasing Ctrl before S still
            // matches.
            return handledKeyDowns.Remove(key, out var downTimestamp)
                && time.GetElapsedTime(downTimestamp) < ChordTimeout;
        }
    }

    private void PruneExpiredHandledKeys()
    {
        // Iterates over a copy because entries are removed from the dictionary inside the loop.
        foreach (var (key, downTimestamp) in handledKeyDowns.ToList())
        {
            if (time.GetElapsedTime(downTimestamp) >= ChordTimeout)
            {
                handledKeyDowns.Remove(key);
            }
        }
    }

    /// <summary>
    /// Gets the command bound to the combination if it was registered and its predicate allows it.
    /// </summary>
    private KeyboardCommand? GetHandledCommand(KeyCombination keys)
    {
        KeyboardCommand? command;
        lock (gate)
        {
            if (!commands.TryGetValue(keys, out command))
            {
                return null;
            }
        }

        // The predicate is checked on every event, so a shortcut can be enabled or disabled
        // without re-registering it.
        if (command.ShouldHandle is { } shouldHandle && !shouldHandle())
        {
            Log.Debug($"Shortcut {keys} skipped by predicate; letting event bubble.");
            return null;
        }

        return command;
    }

    /// <summary>
    /// Exceptions from the action are logged and swallowed, so a failing shortcut still counts as
    /// handled and never breaks the key event pipeline.
    /// </summary>
    private static void ExecuteAction(KeyCombination keys, KeyboardCommand command)
    {
        try
        {
            command.Action();
        }
        catch (Exception ex)
        {
            Log.Error($"Error executing keyboard shortcut {keys}", ex);
        }
    }

    private void Unregister(KeyCombination keys)
    {
        lock (gate)
        {
            // Removing a combination that was overwritten by a later registration also removes the
            // newer command, since entries are keyed only by combination.
            if (commands.Remove(keys))
            {
                Log.Debug($"Unregistered keyboard shortcut: {keys}");
            }
        }
    }

    /// <summary>
    /// A keyboard command with optional predicate.
    /// </summary>
    /// <param name="Action">The action to execute.</param>
    /// <param name="ShouldHandle">Optional predicate; when set and it returns false the shortcut
    /// is not handled so the event bubbles up to regular handling.</param>
    public record KeyboardCommand(Action Action, Func<bool>? ShouldHandle);

    private sealed class Disposable : IDisposable
    {
        private readonly KeyboardCommandRegistry registry;
        private readonly KeyCombination keys;
        private bool disposed;

        public Disposable(KeyboardCommandRegistry registry, KeyCombination keys)
        {
            this.registry = registry;
            this.keys = keys;
        }

        public void Dispose()
        {
            // Repeated Dispose calls unregister only once.
            if (disposed)
            {
                return;
            }

            disposed = true;
            registry.Unregister(keys);
        }
    }
}
