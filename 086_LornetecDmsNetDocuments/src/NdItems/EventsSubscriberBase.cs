using System;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Base class for event subscribers. Exposes thread-safe event dispatch via
/// <see cref="RaiseEventAreaDataChanged"/>.
/// </summary>
public abstract class EventsSubscriberBase
{
    protected object comObject;

    public event Action<string> EventAreaDataChanged;

    protected virtual void RaiseEventAreaDataChanged(string data)
    {
        // Copying the delegate first means a concurrent unsubscribe between the check and the call
        // cannot cause a null invocation.
        var handler = EventAreaDataChanged;
        handler?.Invoke(data);
    }
}
