using System;
using System.Collections;
using System.Collections.Generic;

namespace Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// Owns a set of disposables and disposes them together, the most recently added first.
/// Disposing twice does nothing the second time.
/// </summary>
public class DisposableCollection<T> : IDisposable, IEnumerable<T> where T : IDisposable
{
    private readonly object sync = new object();
    private List<T> items = new List<T>();

    public void Add(T item)
    {
        lock (sync)
            items.Add(item);
    }

    /// <summary>
    /// Disposes every item even when some throw; the first failure is rethrown, or an
    /// <see cref="AggregateException"/> when several fail.
    /// </summary>
    public void Dispose()
    {
        List<T> taken;
        lock (sync)
        {
            taken = items;
            items = new List<T>();
        }

        var failures = new List<Exception>();
        for (var i = taken.Count - 1; i >= 0; i--)
        {
            try
            {
                taken[i]?.Dispose();
            }
            catch (Exception e)
            {
                failures.Add(e);
            }
        }

        if (failures.Count == 1)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failures[0]).Throw();
        if (failures.Count > 1)
            throw new AggregateException(failures);
    }

    public IEnumerator<T> GetEnumerator()
    {
        List<T> snapshot;
        lock (sync)
            snapshot = new List<T>(items);
        return snapshot.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A <see cref="DisposableCollection{T}"/> of any disposables.</summary>
public class DisposableCollection : DisposableCollection<IDisposable>
{
}
