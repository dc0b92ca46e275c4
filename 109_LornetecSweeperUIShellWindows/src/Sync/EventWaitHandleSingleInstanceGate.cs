using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using Lornetec.Platform.Sync;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Windows.Sync;

/// <summary>
/// Windows singleton-instance enforcement via a named Mutex.
///
/// Secondary Sweeper.exe invocations find the mutex held, open
/// the existing <see cref="EventWaitHandle"/>, forward argv over the MetaClean pipe, then exit.
///
/// Mutex naming convention follows the upstream:
///   "<AssemblyProductName>.SingleInstanceMutex"
/// so both tools' instances agree.
/// </summary>
[SupportedOSPlatform("windows")]
internal sealed class EventWaitHandleSingleInstanceGate
    : ISingleInstanceGate, IDisposable
{
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The product name is read once per process; every mutex and event name derives from it, so
    /// all instances must share the same ProductName setting to see each other.
    /// </summary>
    private static readonly string _productName =
        ConfigurationManager.AppSettings["ProductName"] ?? "ZaldeRex";

    private static readonly string _mutexName = _productName + ".SingleInstanceMutex";
    private static readonly string _adminEditorMutexName = _productName + ".AdminProfileEditor";
    /// <summary>
    /// The Local\ prefix scopes the ready event to the current session, while the two mutex names
    /// carry no prefix.
    /// </summary>
    private static readonly string _appReadyMutexName = $@"Local\{_productName}.AppReady";

    /// <summary>
    /// Manual reset: once set, it stays signalled for every waiter until disposed.
    /// </summary>
    private readonly EventWaitHandle _appReadySignal = new(false, EventResetMode.ManualReset, _appReadyMutexName);
    private readonly List<IDisposable> _ownedHandles = [];

    /// <inheritdoc />
    public WaitHandle AppReady => _appReadySignal;

    /// <inheritdoc />
    /// <param name="timeout"><see cref="TimeSpan.Zero"/> for a non-blocking probe.</param>
    public bool TryAcquire(TimeSpan timeout)
        => TryAcquireCore(_mutexName, timeout);

    /// <inheritdoc />
    /// <remarks>
    /// Non-blocking probe on the admin profile-editor mutex — <c>false</c> means another
    /// admin instance already holds it and this process should exit.
    /// </remarks>
    public bool TryAcquireAdminEditor()
        => TryAcquireCore(_adminEditorMutexName, TimeSpan.Zero);

    private bool TryAcquireCore(string mutexName, TimeSpan timeout)
    {
        try
        {
            var handle = ProcessLock.TryAcquire(mutexName, timeout);

            if (handle == null)
            {
                return false;
            }

            // Each successful acquire is kept so Release can free it; acquiring the same name
            // twice stores two handles.
            _ownedHandles.Add(handle);
            return true;
        }
        catch (Exception ex) when (ex is IOException
                                       or ObjectDisposedException
                                       or InvalidOperationException
                                       or UnauthorizedAccessException
                                       or WaitHandleCannotBeOpenedException)
        {
            _log.Warn($"Mutex '{mutexName}' acquisition failed: {ex.Message}");
            return false;
        }
    }

    /// <inheritdoc />
    public void MarkAppAsReady() => _appReadySignal.Set();

    /// <inheritdoc />
    public void Release()
    {
        foreach (var handle in _ownedHandles)
        {
            handle.Dispose();
        }

        _ownedHandles.Clear();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Mutex handles are released before the ready event is disposed.
        Release();
        _appReadySignal.Dispose();
    }
}
