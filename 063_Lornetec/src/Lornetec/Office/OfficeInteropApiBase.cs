/*
 * Runs each Office operation against a fresh instance from the abstract CreateOfficeInstance,
 * inside SynchronizeAndCleanup. That helper holds a lock for the whole operation, including
 * disposal of the instance. It then forces a full garbage collection and waits for finalizers
 * before it lets go of the lock, so COM wrappers left by one operation are released before the
 * next begins. In Sequential mode the lock is a named mutex per concrete type, so operations of
 * the same backend run one at a time, even across processes.
 */
using System;
using System.Threading;

using Lornetec.Docx.Common;

using log4net;

namespace Lornetec.Office;

public abstract class OfficeInteropApiBase : IOfficeFileConverter
{
    private readonly InteropOperationMode _operationMode;

    public OfficeInteropApiBase(InteropOperationMode mode)
    {
        _operationMode = mode;
    }

    public bool VerifyCanCreate()
        => SynchronizeAndCleanup(() =>
        {
            // Any failure to start the Office instance is logged and reported as false instead of
            // thrown.
            try
            {
                using var _ = CreateOfficeInstance();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return false;
            }
        });

    public void Validate(
        string originalFilePath,
        string outputFilePath,
        string? password,
        CancellationToken? cancellationToken = null)
    {
        Logger.Info($"Creating Password Free Copy of File using {GetType()} backend");

        SynchronizeAndCleanup(() =>
        {
            using var apiInstance = CreateOfficeInstance();
            apiInstance.Validate(originalFilePath, outputFilePath, password, cancellationToken);
            return true;
        });
    }

    public void ConvertFileToPdf(
        string originalFilePath,
        string outputPdfFilePath,
        string? password = "")
    {
        Logger.Info($"Converting File to PDF using {GetType()} backend");

        SynchronizeAndCleanup(() =>
        {
            using IOfficeInteropConverter apiInstance = CreateOfficeInstance();

            apiInstance.ConvertFileToPdf(
                originalFilePath,
                outputPdfFilePath,
                password);

            return true;
        });
    }

    protected T SynchronizeAndCleanup<T>(Func<T> function)
    {
        using (GetLock())
        {
            try
            {
                return function();
            }
            finally
            {
                // This runs even when function throws, so cleanup also happens after a failure.
                Logger.Info("Triggering Garbage Collection");

                GC.Collect();
                GC.WaitForPendingFinalizers();

                Logger.Info("Garbage Collection finished.");
            }
        }
    }

    internal abstract IOfficeInteropConverter CreateOfficeInstance();

    private IDisposable GetLock()
    {
        if (_operationMode == InteropOperationMode.Sequential)
        {
            return OfficeApplicationMutex.Create(this.GetType().Name);
        }

        // Each LockObject enters a monitor on its own new object, so outside Sequential mode calls
        // never wait for one another.
        return new LockObject();
    }

    private class LockObject : IDisposable
    {
        private object _syncLock;

        public LockObject()
        {
            _syncLock = new object();
            Monitor.Enter(_syncLock);
        }

        public void Dispose()
        {
            Monitor.Exit(_syncLock);
        }
    }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(OfficeInteropApiBase));
}
