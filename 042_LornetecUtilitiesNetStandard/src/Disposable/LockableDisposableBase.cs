using System;
using System.Collections.Generic;
using System.Threading;

namespace Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// Dispose pattern base whose users can hold off disposal: while any
/// <see cref="PreventDispose"/> lock is open, <see cref="Dispose"/> waits for it to close.
/// <para>
/// An object created with a parent keeps the parent alive in the same way: a dispose lock on
/// the child also locks the parent, and disposing the parent first disposes every live child.
/// </para>
/// </summary>
public abstract class LockableDisposableBase : IDisposable
{
    private readonly object sync = new object();
    private readonly LockableDisposableBase? parent;
    private readonly List<WeakReference<LockableDisposableBase>> children = new();
    private int preventCount;
    // Open locks per acquiring thread, so a thread disposing an object it has locked itself does
    // not wait for its own locks.
    private readonly Dictionary<Thread, int> preventCountByThread = new();
    private bool disposalStarted;
    private Thread? disposingThread;

    protected LockableDisposableBase()
        : this(null)
    {
    }

    /// <param name="parentDisposableObject">Object this one depends on; may be null.</param>
    protected LockableDisposableBase(LockableDisposableBase? parentDisposableObject)
    {
        parent = parentDisposableObject;
        parent?.AddChild(this);
    }

    ~LockableDisposableBase()
    {
        PerformDispose(false);
    }

    /// <summary>
    /// Keeps the object (and its parents) from being disposed until the returned lock is
    /// disposed. Throws <see cref="ObjectDisposedException"/> when disposal has already started,
    /// except on the thread that is running the disposal.
    /// </summary>
    public DisposeLock PreventDispose()
    {
        DisposeLock? parentLock = parent?.PreventDispose();
        try
        {
            lock (sync)
            {
                if (disposalStarted && disposingThread != Thread.CurrentThread)
                    throw new ObjectDisposedException(GetType().FullName);
                preventCount++;
                preventCountByThread.TryGetValue(Thread.CurrentThread, out var held);
                preventCountByThread[Thread.CurrentThread] = held + 1;
            }
        }
        catch
        {
            parentLock?.Dispose();
            throw;
        }

        return new DisposeLock(this, parentLock, Thread.CurrentThread);
    }

    /// <summary>Throws <see cref="ObjectDisposedException"/> once disposal has begun.</summary>
    protected void ThrowIfDisposalStarted()
    {
        lock (sync)
        {
            if (disposalStarted)
                throw new ObjectDisposedException(GetType().FullName);
        }
    }

    /// <summary>
    /// Waits for every open dispose lock to close, disposes live children, then calls
    /// <see cref="PerformDispose"/> once.
    /// </summary>
    public void Dispose()
    {
        lock (sync)
        {
            if (disposalStarted)
                return;
            disposalStarted = true;
            disposingThread = Thread.CurrentThread;
            while (preventCount > HeldBy(Thread.CurrentThread))
                Monitor.Wait(sync);
        }

        try
        {
            foreach (var child in TakeChildren())
                child.Dispose();

            PerformDispose(true);
        }
        finally
        {
            lock (sync)
                disposingThread = null;

            parent?.RemoveChild(this);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Releases the object's resources. <paramref name="disposing"/> is false on the finalizer
    /// path, where other managed objects must not be touched.
    /// </summary>
    protected virtual void PerformDispose(bool disposing)
    {
    }

    private void AddChild(LockableDisposableBase child)
    {
        lock (sync)
        {
            if (disposalStarted)
                throw new ObjectDisposedException(GetType().FullName);
            children.RemoveAll(reference => !reference.TryGetTarget(out _));
            children.Add(new WeakReference<LockableDisposableBase>(child));
        }
    }

    private void RemoveChild(LockableDisposableBase child)
    {
        lock (sync)
            children.RemoveAll(reference => !reference.TryGetTarget(out var target) || ReferenceEquals(target, child));
    }

    private List<LockableDisposableBase> TakeChildren()
    {
        lock (sync)
        {
            var live = new List<LockableDisposableBase>();
            foreach (var reference in children)
                if (reference.TryGetTarget(out var child))
                    live.Add(child);
            children.Clear();
            // The newest child is disposed first.
            live.Reverse();
            return live;
        }
    }

    private int HeldBy(Thread thread) =>
        preventCountByThread.TryGetValue(thread, out var held) ? held : 0;

    private void Release(Thread acquiringThread)
    {
        lock (sync)
        {
            preventCount--;
            var held = HeldBy(acquiringThread) - 1;
            if (held > 0)
                preventCountByThread[acquiringThread] = held;
            else
                preventCountByThread.Remove(acquiringThread);
            Monitor.PulseAll(sync);
        }
    }

    /// <summary>An open dispose lock; disposing it lets disposal go ahead.</summary>
    public sealed class DisposeLock : IDisposable
    {
        private LockableDisposableBase? owner;
        private readonly DisposeLock? parentLock;
        private readonly Thread acquiringThread;

        internal DisposeLock(LockableDisposableBase owner, DisposeLock? parentLock, Thread acquiringThread)
        {
            this.owner = owner;
            this.parentLock = parentLock;
            this.acquiringThread = acquiringThread;
        }

        public void Dispose()
        {
            var released = Interlocked.Exchange(ref owner, null);
            if (released is null)
                return;

            released.Release(acquiringThread);
            parentLock?.Dispose();
        }
    }
}
