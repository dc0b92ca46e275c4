using System;
using System.Collections.Generic;

using log4net;

using SysConvert = System.Convert;

namespace Lornetec.Sweeper.UI.Mip;

/// <summary>
/// The files this instance handed the Outlook add-in with the Purview protection stripped.
/// Keyed by a content hash: tracking survives renames and other copies, and never retains or writes the content.
/// </summary>
internal sealed class MipStrippedOutputs
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(MipStrippedOutputs));

    /// <summary>Most recent hashes kept. The set is never saved; this bounds a long-lived process.</summary>
    public const int Capacity = 256;

    /// Raised when <see cref="Record"/> registers a new file.
    private readonly Action onRecorded;
    /// <summary>
    /// A single lock guards both the set and the queue, so they always hold the same hashes.
    /// </summary>
    private readonly object gate = new();
    private readonly HashSet<string> hashes = new(StringComparer.Ordinal);
    private readonly Queue<string> ring = new();

    public MipStrippedOutputs(Action onRecorded) => this.onRecorded = onRecorded;

    /// One unprotected output handed to the add-in. The bytes are only hashed — never copied, named, or displayed.
    public void Record(string operation, string path, byte[] output)
    {
        // An empty output is neither logged nor hashed, so it can never mark anything as stripped.
        if (output.Length == 0) return;

        logger.Info($"[IPC-Svc] {operation} handed the Outlook add-in an unprotected copy of Purview-protected {path}");

        // The callback fires only on first registration. Handing over the same bytes again logs
        // but does not raise it again.
        if (!Register(output)) return;

        // A failing callback is logged and swallowed, so the hand-over itself still succeeds.
        try { onRecorded(); }
        catch (Exception ex) { logger.Warn($"[IPC-Svc] Could not record the unprotected copy of {path}", ex); }
    }

    /// An output computed by the add-in from a file already registered here; it is registered too.
    public void RecordDerived(string operation, string path, byte[] output)
    {
        if (output.Length == 0) return;

        logger.Info($"[IPC-Svc] {operation} of {path}: output keeps the Purview protection-stripped mark of its input");

        // Derived outputs are tracked but never raise the callback.
        Register(output);
    }

    public bool Contains(byte[] bytes)
    {
        string hash = Hash(bytes);

        lock (gate) return hashes.Contains(hash);
    }

    /// <returns>Whether the hash was new.</returns>
    private bool Register(byte[] bytes)
    {
        string hash = Hash(bytes);

        lock (gate)
        {
            // A repeated hash keeps its original queue position, so eviction follows first
            // registration, not latest use.
            if (!hashes.Add(hash)) return false;

            ring.Enqueue(hash);
            // When the 257th distinct hash arrives, the oldest one is dropped and Contains then
            // reports false for it.
            if (ring.Count > Capacity) hashes.Remove(ring.Dequeue());

            return true;
        }
    }

    /// <summary>
    /// Always 64 uppercase hex characters, so an ordinal comparison is consistent.
    /// </summary>
    private static string Hash(byte[] bytes) =>
        SysConvert.ToHexString(System.Security.Cryptography.SHA256.HashData(bytes));
}
