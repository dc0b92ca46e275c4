using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using static Lornetec.CompareTool.Responsive.Responsive;

namespace Lornetec.CompareTool.Responsive;

/// <summary>
/// Per-scope state. Keyed off the scope's FrameworkElement via a ConditionalWeakTable.
/// </summary>
internal static class ScopeRegistry
{
    /// <summary>
    /// The table holds scopes weakly, so a scope's state goes away with the scope and this registry
    /// never keeps it alive.
    /// </summary>
    private static readonly ConditionalWeakTable<FrameworkElement, ScopeState> s_table = [];

    /// <summary>Returns the (lazily-created) per-scope state.</summary>
    public static ScopeState Get(FrameworkElement scope) =>
        s_table.GetValue(scope, s => new ScopeState(s));

    /// <summary>
    /// Subscribes <paramref name="fe"/> to scope-wide rebuckets. Idempotent (deduped by
    /// reference). Subscribers are tracked as <see cref="WeakReference{FrameworkElement}"/>;
    /// dead entries are pruned while enumerating <see cref="AliveSubscribers"/>.
    /// </summary>
    public static void AddSubscriber(FrameworkElement scope, FrameworkElement fe)
    {
        var state = Get(scope);
        // Dead references never match, so a collected element can't block a new add. The check is
        // a linear scan, which is fine for short subscriber lists.
        if (state.Subscribers.Any(wr => wr.TryGetTarget(out var t) && ReferenceEquals(t, fe)))
        {
            return;
        }
        state.Subscribers.Add(new WeakReference<FrameworkElement>(fe));
    }

    /// <summary>Sweeps the scope's subscriber list and yields every still-alive FrameworkElement.</summary>
    public static IEnumerable<FrameworkElement> AliveSubscribers(FrameworkElement scope)
    {
        // Calling Get creates the scope's state if it does not exist yet, even when there are no
        // subscribers.
        var s = Get(scope);
        // Walks backwards so RemoveAt only shifts entries already visited. Pruning is lazy: dead
        // entries are dropped only as far as the caller enumerates.
        for (var j = s.Subscribers.Count - 1; j >= 0; j--)
        {
            if (s.Subscribers[j].TryGetTarget(out var t))
            {
                yield return t;
                continue;
            }
            s.Subscribers.RemoveAt(j);
        }
    }

    /// <summary>The shared debounce timer of the scope.</summary>
    public static DispatcherTimer Debouncer(FrameworkElement scope) => Get(scope).DebounceTimer;

    /// <summary>The last committed size-class for the scope (null until one is set).</summary>
    public static SizeClass? LastClass(FrameworkElement scope) =>
        s_table.TryGetValue(scope, out var s) ? s.LastClass : null;

    /// <summary>Stores the last committed size-class for the scope.</summary>
    public static void SetLastClass(FrameworkElement scope, SizeClass? cls) => Get(scope).LastClass = cls;

    internal sealed class ScopeState
    {
        public readonly List<WeakReference<FrameworkElement>> Subscribers;
        public SizeClass? LastClass;
        public readonly DispatcherTimer DebounceTimer;

        public ScopeState(FrameworkElement scope)
        {
            Subscribers = [];
            // The timer is bound to the scope's dispatcher, so it ticks on that element's UI
            // thread.
            DebounceTimer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(16),
                DispatcherPriority.Render,
                (_, _) =>
                {
                },
                scope.Dispatcher);
            DebounceTimer.Stop();
        }
    }
}
