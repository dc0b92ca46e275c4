/*
 * Forwards changes of IsReadyForCompare on any tracked side view model to one callback and ignores
 * every other property change. Track and Untrack subscribe or unsubscribe only when the tracked
 * set actually changes. Dispose detaches from all tracked slots.
 */
using System.ComponentModel;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

/// <summary>
/// Watches one-or-more <see cref="SideViewModel"/> instances for <see cref="SideViewModel.IsReadyForCompare"/>
/// changes and invokes a callback.
/// </summary>
public sealed class ReadyForCompareChangeObserver : IDisposable
{
    private readonly HashSet<SideViewModel> _tracked = new();
    private readonly Action _onReadyForCompareChanged;

    public ReadyForCompareChangeObserver(Action onReadyForCompareChanged)
    {
        _onReadyForCompareChanged = onReadyForCompareChanged;
    }

    public void Track(SideViewModel slot)
    {
        // Add returns false for an already tracked slot, so tracking it twice never attaches a
        // second handler that would fire the callback twice.
        if (_tracked.Add(slot))
        {
            slot.PropertyChanged += OnReadyForCompareChanged;
        }
    }

    public void Untrack(SideViewModel slot)
    {
        if (_tracked.Remove(slot))
        {
            slot.PropertyChanged -= OnReadyForCompareChanged;
        }
    }

    public void Dispose()
    {
        foreach (var slot in _tracked)
        {
            slot.PropertyChanged -= OnReadyForCompareChanged;
        }

        _tracked.Clear();
    }

    private void OnReadyForCompareChanged(object? sender, PropertyChangedEventArgs args)
    {
        // The callback gets no sender, so it must re-read the state it needs.
        if (args.PropertyName == nameof(SideViewModel.IsReadyForCompare))
        {
            _onReadyForCompareChanged();
        }
    }
}
