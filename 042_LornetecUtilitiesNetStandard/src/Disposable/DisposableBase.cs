using System;

namespace Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// Dispose pattern base. <see cref="Dispose"/> runs <see cref="PerformDispose"/> with
/// <c>true</c> once, under <see cref="DisposeLock"/>; an object that was never disposed has
/// <see cref="PerformDispose"/> called with <c>false</c> from its finalizer.
/// </summary>
public abstract class DisposableBase : IDisposable
{
    /// <summary>
    /// Held while the object is disposed. Code that must not overlap disposal takes it and checks
    /// <see cref="Disposed"/> inside.
    /// </summary>
    public object DisposeLock { get; } = new object();

    /// <summary>True once <see cref="Dispose"/> has run.</summary>
    public bool Disposed { get; private set; }

    ~DisposableBase()
    {
        PerformDispose(false);
    }

    public void Dispose()
    {
        lock (DisposeLock)
        {
            if (Disposed)
                return;

            Disposed = true;
            PerformDispose(true);
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>Throws <see cref="ObjectDisposedException"/> once the object is disposed.</summary>
    public void ThrowIfDisposed()
    {
        if (Disposed)
            throw new ObjectDisposedException(GetType().FullName);
    }

    /// <summary>
    /// Releases the object's resources. <paramref name="disposing"/> is false on the finalizer
    /// path, where other managed objects must not be touched.
    /// </summary>
    protected virtual void PerformDispose(bool disposing)
    {
    }
}
