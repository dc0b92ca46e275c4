using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lornetec.Utilities.NetStandard.Concurrency;

/// <summary>
/// A set of named reader/writer resources. Callers ask for <see cref="Resource.Read"/> or
/// <see cref="Resource.Write"/> access to one or more resources, combine them with
/// <see cref="Access.And"/> and take them all at once with <see cref="Access.Acquire"/>.
/// <para>
/// Resources of all managers are taken in one global order (the order in which they were
/// registered, a parent manager's resources coming before those a child registers later), so two
/// callers that acquire overlapping sets in one call cannot deadlock each other.
/// </para>
/// </summary>
public class ResourceManager
{
    private static long nextResourceId;

    private readonly ResourceManager? parent;
    private readonly List<Resource> resources = new();

    public ResourceManager(ResourceManager? parent)
    {
        this.parent = parent;
    }

    /// <summary>The manager this one was created under; may be null.</summary>
    public ResourceManager? Parent => parent;

    /// <summary>The resources registered on this manager, in registration order.</summary>
    public IReadOnlyList<Resource> Resources
    {
        get
        {
            lock (resources)
            {
                return resources.ToList();
            }
        }
    }

    protected Resource RegisterResource()
    {
        var resource = new Resource(this, Interlocked.Increment(ref nextResourceId));
        lock (resources)
        {
            resources.Add(resource);
        }
        return resource;
    }

    /// <summary>Takes all the given accesses together (see <see cref="Access.Acquire"/>).</summary>
    public static Access.Lock Acquire(params Access[] accesses)
    {
        return Acquire((IEnumerable<Access>)accesses);
    }

    /// <summary>Takes all the given accesses together (see <see cref="Access.Acquire"/>).</summary>
    public static Access.Lock Acquire(IEnumerable<Access> accesses)
    {
        return new Access(accesses.SelectMany(access => access.Parts)).Acquire();
    }

    /// <summary>
    /// One lockable resource: a reader/writer lock that the same thread may take again while it
    /// holds it.
    /// </summary>
    public sealed class Resource
    {
        private readonly ReaderWriterLockSlim rwLock = new(LockRecursionPolicy.SupportsRecursion);

        internal Resource(ResourceManager manager, long id)
        {
            Manager = manager;
            Id = id;
            Read = new Access(new[] { (this, false) });
            Write = new Access(new[] { (this, true) });
        }

        public ResourceManager Manager { get; }

        /// <summary>Position of the resource in the global acquisition order.</summary>
        internal long Id { get; }

        /// <summary>Shared access: any number of readers at once.</summary>
        public Access Read { get; }

        /// <summary>Exclusive access: no other reader or writer meanwhile.</summary>
        public Access Write { get; }

        internal void Enter(bool write)
        {
            // A thread that already writes may read again; the write lock covers it.
            if (write)
            {
                rwLock.EnterWriteLock();
            }
            else if (rwLock.IsWriteLockHeld)
            {
                rwLock.EnterWriteLock();
            }
            else
            {
                rwLock.EnterReadLock();
            }
        }

        internal void Exit(bool write)
        {
            if (write || rwLock.IsWriteLockHeld)
            {
                rwLock.ExitWriteLock();
            }
            else
            {
                rwLock.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// Read or write access to one or more resources, taken together by <see cref="Acquire"/>.
    /// </summary>
    public sealed class Access
    {
        internal Access(IEnumerable<(Resource Resource, bool Write)> parts)
        {
            // One entry per resource: asking for read and write of the same resource gives write.
            Parts = parts
                .GroupBy(part => part.Resource)
                .Select(group => (group.Key, group.Any(part => part.Write)))
                .OrderBy(part => part.Key.Id)
                .ToArray();
        }

        internal IReadOnlyList<(Resource Resource, bool Write)> Parts { get; }

        /// <summary>This access together with the other ones.</summary>
        public Access And(params Access[] others)
        {
            return new Access(Parts.Concat(others.SelectMany(other => other.Parts)));
        }

        /// <summary>
        /// Blocks until every resource of this access is held, taking them in the global order.
        /// Disposing the returned lock releases them in reverse order.
        /// </summary>
        public Lock Acquire()
        {
            var taken = new List<(Resource Resource, bool Write)>(Parts.Count);
            try
            {
                foreach (var part in Parts)
                {
                    part.Resource.Enter(part.Write);
                    taken.Add(part);
                }
            }
            catch
            {
                Release(taken);
                throw;
            }
            return new Lock(taken);
        }

        private static void Release(List<(Resource Resource, bool Write)> taken)
        {
            for (var i = taken.Count - 1; i >= 0; i--)
            {
                taken[i].Resource.Exit(taken[i].Write);
            }
            taken.Clear();
        }

        /// <summary>Held resources; disposing releases them once, on the acquiring thread.</summary>
        public sealed class Lock : IDisposable
        {
            private List<(Resource Resource, bool Write)>? taken;

            internal Lock(List<(Resource Resource, bool Write)> taken)
            {
                this.taken = taken;
            }

            public void Dispose()
            {
                var held = Interlocked.Exchange(ref taken, null);
                if (held != null)
                {
                    Release(held);
                }
            }
        }
    }
}
