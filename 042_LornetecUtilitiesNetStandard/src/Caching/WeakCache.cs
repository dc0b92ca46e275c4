using System;

namespace Lornetec.Utilities.NetStandard.Caching;

/// <summary>
/// Holds one cached value weakly, so the garbage collector may drop it, except while
/// <see cref="StronglyCache"/> is set: then the value is also held strongly and stays.
/// </summary>
public class WeakCache<T> where T : class
{
    private readonly object sync = new object();
    private WeakReference<T>? weak;
    private T? strong;
    private bool stronglyCache;

    /// <summary>
    /// While true the cached value cannot be collected; switching it off leaves only the weak
    /// reference.
    /// </summary>
    public bool StronglyCache
    {
        get
        {
            lock (sync)
            {
                return stronglyCache;
            }
        }
        set
        {
            lock (sync)
            {
                stronglyCache = value;
                strong = value && weak != null && weak.TryGetTarget(out var target) ? target : null;
            }
        }
    }

    public bool TryGetValue(out T value)
    {
        lock (sync)
        {
            if (weak != null && weak.TryGetTarget(out var target))
            {
                value = target;
                return true;
            }
            value = null!;
            return false;
        }
    }

    public void Set(T value)
    {
        lock (sync)
        {
            weak = new WeakReference<T>(value);
            strong = stronglyCache ? value : null;
        }
    }
}
