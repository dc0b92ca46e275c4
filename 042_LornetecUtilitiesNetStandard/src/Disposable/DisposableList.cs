using System;
using System.Collections.Generic;

namespace Lornetec.Utilities.NetStandard.Disposable;

/// <summary>
/// A list that owns its items: disposing the list disposes every item, in list order.
/// </summary>
public class DisposableList<T> : List<T>, IDisposable where T : IDisposable
{
    public DisposableList()
    {
    }

    public DisposableList(IEnumerable<T> items)
        : base(items)
    {
    }

    public void Dispose()
    {
        foreach (var item in this)
            item?.Dispose();
        Clear();
    }
}
