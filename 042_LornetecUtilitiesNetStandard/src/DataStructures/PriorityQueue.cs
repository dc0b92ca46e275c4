using System;
using System.Collections.Generic;

namespace Lornetec.Utilities.NetStandard.DataStructures;

/// <summary>
/// A max-heap of items ordered by their own comparison: <see cref="PeekMax"/> and
/// <see cref="PopMax"/> give the greatest item. Items that compare equal come out in no
/// particular order.
/// </summary>
public class PriorityQueue<T> where T : IComparable<T>
{
    private readonly List<T> heap = new List<T>();

    public PriorityQueue()
    {
    }

    public PriorityQueue(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    public int Count => heap.Count;

    public void Add(T item)
    {
        heap.Add(item);
        var index = heap.Count - 1;
        while (index > 0)
        {
            var parent = (index - 1) / 2;
            if (heap[parent].CompareTo(heap[index]) >= 0)
            {
                break;
            }
            (heap[parent], heap[index]) = (heap[index], heap[parent]);
            index = parent;
        }
    }

    /// <summary>The greatest item, left in the queue. Throws when the queue is empty.</summary>
    public T PeekMax()
    {
        if (heap.Count == 0)
        {
            throw new InvalidOperationException("The priority queue is empty.");
        }
        return heap[0];
    }

    /// <summary>Removes and returns the greatest item. Throws when the queue is empty.</summary>
    public T PopMax()
    {
        var max = PeekMax();
        var last = heap[heap.Count - 1];
        heap.RemoveAt(heap.Count - 1);
        if (heap.Count > 0)
        {
            heap[0] = last;
            var index = 0;
            while (true)
            {
                var left = 2 * index + 1;
                var right = left + 1;
                var largest = index;
                if (left < heap.Count && heap[left].CompareTo(heap[largest]) > 0)
                {
                    largest = left;
                }
                if (right < heap.Count && heap[right].CompareTo(heap[largest]) > 0)
                {
                    largest = right;
                }
                if (largest == index)
                {
                    break;
                }
                (heap[largest], heap[index]) = (heap[index], heap[largest]);
                index = largest;
            }
        }
        return max;
    }
}

/// <summary>
/// A max-heap of values by priority: <see cref="PeekMax"/> and <see cref="PopMax"/> give the
/// value with the highest priority.
/// </summary>
public class PriorityQueue<TPriority, TValue> where TPriority : IComparable<TPriority>
{
    private readonly PriorityQueue<Entry> queue = new PriorityQueue<Entry>();

    public PriorityQueue()
    {
    }

    public PriorityQueue(IEnumerable<PrioritizedValue<TPriority, TValue>> values)
    {
        foreach (var value in values)
        {
            Add(value);
        }
    }

    public int Count => queue.Count;

    public void Add(TPriority priority, TValue value) => Add(new PrioritizedValue<TPriority, TValue>(priority, value));

    public void Add(PrioritizedValue<TPriority, TValue> value) => queue.Add(new Entry(value));

    public PrioritizedValue<TPriority, TValue> PeekMax() => queue.PeekMax().Value;

    public PrioritizedValue<TPriority, TValue> PopMax() => queue.PopMax().Value;

    private readonly struct Entry : IComparable<Entry>
    {
        public Entry(PrioritizedValue<TPriority, TValue> value)
        {
            Value = value;
        }

        public PrioritizedValue<TPriority, TValue> Value { get; }

        public int CompareTo(Entry other) => Value.Priority.CompareTo(other.Value.Priority);
    }
}
