using Avalonia;
using Avalonia.Controls;

namespace Lornetec.Tabs.Avalonia.Platform;

/// <summary>
/// The <see cref="IWindowPositioner"/>: direct moves go out at once; follow moves go out at once in
/// <see cref="FollowWriteMode.Immediate"/>, or coalesce to the latest position and go out on the
/// next frame of the clock in <see cref="FollowWriteMode.PerFrame"/>.
/// </summary>
internal sealed class WindowPositioner : IWindowPositioner
{
    private readonly IDragAnimationClock _clock;
    private Window? _pendingWindow;
    private PixelPoint _pendingPosition;
    private bool _frameRequested;
    private int _generation;

    public WindowPositioner(IDragAnimationClock clock, FollowWriteMode writeMode)
    {
        _clock = clock;
        WriteMode = writeMode;
    }

    public FollowWriteMode WriteMode { get; }

    public void RequestFollowPosition(Window window, PixelPoint position)
    {
        if (WriteMode == FollowWriteMode.Immediate)
        {
            MoveTo(window, position);
            return;
        }

        // Only the latest request of a frame is written.
        _pendingWindow = window;
        _pendingPosition = position;
        if (_frameRequested)
        {
            return;
        }

        _frameRequested = true;
        int generation = _generation;
        _clock.RequestFrame(window, _ => Flush(generation));
    }

    public void MoveTo(Window window, PixelPoint position)
    {
        // A direct move supersedes a follow move still waiting for its frame.
        if (ReferenceEquals(_pendingWindow, window))
        {
            _pendingWindow = null;
        }

        if (window.Position != position)
        {
            window.Position = position;
        }
    }

    public void Reset()
    {
        // A frame already requested finds its generation stale and writes nothing.
        _generation++;
        _frameRequested = false;
        _pendingWindow = null;
    }

    private void Flush(int generation)
    {
        if (generation != _generation)
        {
            return;
        }

        _frameRequested = false;
        if (_pendingWindow is { } window)
        {
            _pendingWindow = null;
            if (window.Position != _pendingPosition)
            {
                window.Position = _pendingPosition;
            }
        }
    }
}
