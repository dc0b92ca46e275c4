/*
 * Pushes a mip.fileNotice event through the attached transport for each published decrypt result,
 * and keeps the set of handles whose decrypt is still in progress. BeginDecrypt adds a handle and
 * returns a scope whose disposal removes it; the first BeginDecrypt also subscribes to the
 * sign-in's in-flight change event. When that event fires, every active handle is pushed again as
 * detected, carrying the new interactive flag. One lock guards the set and the flag, and pushes
 * happen outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Lornetec.Identity;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Sweeper.UI.Mip;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.Sweeper.UI.Shell.Windows.Mip;

/// <summary>
/// Real <see cref="IMipFileNotices"/>: pushes a "mip.fileNotice" event to the webapp for each
/// published decrypt and tracks which decrypts are live so they can be re-published when the
/// interactive sign-in goes in or out of flight.
/// </summary>
public sealed class MipFileNotices : IMipFileNotices
{
    // ReSharper disable once InconsistentNaming
    private static readonly ILog Log = LogManager.GetLogger(typeof(MipFileNotices));

    private readonly Func<MipInteractiveSignIn> _signIn;
    private readonly object _gate = new();
    private readonly HashSet<ArtefactHandle> _activeDecrypts = [];

    private bool _interactiveInFlight;
    /// <summary>
    /// Kept as an int so Interlocked.Exchange can set it; 1 means the sign-in event is already
    /// subscribed.
    /// </summary>
    private int _signInSubscribed;
    private TransportHost? _transport;

    public MipFileNotices(Func<MipInteractiveSignIn> signIn)
    {
        _signIn = signIn;
    }

    /// <summary>
    /// Until this runs, _transport is null and every push is skipped.
    /// </summary>
    public void AttachTransport(TransportHost transport)
    {
        _transport = transport;
    }

    public void Publish(ArtefactHandle handle, bool detected, string? decryptedAs)
    {
        bool interactive;
        // Interactive only when the file was detected, a sign-in is in flight and the handle is
        // still inside its decrypt scope; a publish after the scope is disposed reports false.
        lock (_gate)
            interactive = detected && _interactiveInFlight && _activeDecrypts.Contains(handle);

        ForceSync(handle, detected, interactive, decryptedAs);
    }

    public IDisposable BeginDecrypt(ArtefactHandle handle)
    {
        SubscribeToSignIn();
        // A handle is held once in the set, so the first disposed scope for a handle removes it.
        lock (_gate)
            _activeDecrypts.Add(handle);

        return new Scope(this, handle);
    }

    /// <summary>
    /// Subscribes to the interactive-sign-in change event exactly once.
    /// </summary>
    private void SubscribeToSignIn()
    {
        if (Interlocked.Exchange(ref _signInSubscribed, 1) != 0)
            return;

        _signIn().InteractiveInFlightChanged += OnInteractiveInFlightChanged;
    }

    private void EndDecrypt(ArtefactHandle handle)
    {
        lock (_gate)
            _activeDecrypts.Remove(handle);
    }

    private void OnInteractiveInFlightChanged(bool inFlight)
    {
        ArtefactHandle[] handles;
        lock (_gate)
        {
            _interactiveInFlight = inFlight;
            // Copies the set under the lock so the pushes below run without holding it.
            handles = [.. _activeDecrypts];
        }

        foreach (var handle in handles)
            ForceSync(handle, detected: true, interactive: inFlight, decryptedAs: null);
    }

    private void ForceSync(ArtefactHandle handle, bool detected, bool interactive, string? decryptedAs)
    {
        try
        {
            _transport?.PushEvent(
                "mip.fileNotice",
                new { handle, detected, interactive, decryptedAs }
            );
        }
        catch (Exception exception)
        {
            Log.Warn($"Failed to push a Purview notice for {handle}", exception);
        }
    }

    private sealed class Scope : IDisposable
    {
        private readonly MipFileNotices _owner;
        private readonly ArtefactHandle _handle;
        private bool _disposed;

        public Scope(MipFileNotices owner, ArtefactHandle handle)
        {
            _owner = owner;
            _handle = handle;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
            _owner.EndDecrypt(_handle);
        }
    }
}
