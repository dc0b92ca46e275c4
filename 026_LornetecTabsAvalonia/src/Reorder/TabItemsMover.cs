using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Lornetec.Tabs.Avalonia.Reorder;

/// <summary>
/// Moves one item inside an observable items source while preserving the
/// concrete collection's own change semantics when it provides them.
/// </summary>
internal static class TabItemsMover
{
    /// <summary>
    /// Observable collections expose <c>Move</c> only through their generic
    /// concrete type. The source remains an untyped <see cref="IList"/>, so
    /// cache one reflected method per concrete source type and invoke it
    /// without copying.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, MethodInfo?> MoveMethods = new();

    /// <summary>
    /// Out-of-range or equal indices are ignored silently rather than thrown, so a stale drag index
    /// cannot corrupt the list.
    /// </summary>
    public static void Move(IList list, int fromIndex, int toIndex)
    {
        if (fromIndex == toIndex)
        {
            return;
        }

        if (fromIndex < 0
            || toIndex < 0
            || fromIndex >= list.Count
            || toIndex >= list.Count)
        {
            return;
        }

        // A public instance Move(int, int) on the concrete type is preferred so the collection
        // raises a single move change instead of a remove plus an add.
        var move = MoveMethodFor(list.GetType());
        if (move != null)
        {
            try
            {
                move.Invoke(list, [fromIndex, toIndex]);
            }
            catch (TargetInvocationException exception)
                when (exception.InnerException != null)
            {
                // Rethrowing the inner exception keeps its original stack and type instead of the
                // reflection wrapper.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }

            return;
        }

        // Fallback for lists without Move: after RemoveAt, toIndex is taken in the shortened list,
        // which matches Move semantics for a valid index.
        var item = list[fromIndex];
        list.RemoveAt(fromIndex);
        list.Insert(toIndex, item);
    }

    private static MethodInfo? MoveMethodFor(Type listType)
    {
        // A null result is cached too, so types lacking Move are probed by reflection only once.
        return MoveMethods.GetOrAdd(
            listType,
            type => type.GetMethod(
                "Move",
                BindingFlags.Instance | BindingFlags.Public,
                binder: null,
                types: [typeof(int), typeof(int)],
                modifiers: null));
    }
}
