/*
 * While the attached Enabled property is true on a ScrollViewer, its preview drag events drive a
 * shared dispatcher timer that scrolls the viewer whenever a drag hovers within 50 units of its
 * top or bottom edge. OnDragOver sets the target viewer and speed, StartScrolling creates the
 * timer once, and each tick adds the speed to the vertical offset. Leaving, dropping or hovering
 * mid-viewer tears the timer down. All state is static, so only one viewer scrolls at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

internal static class AutoScrollBehavior
{
    private const double SCROLL_ZONE_SIZE = 50;
    private const double SCROLL_SPEED = 15;
    private const long SCROLL_INTERVAL_MS = 16;

    public static readonly DependencyProperty EnabledProperty = DependencyProperty
        .RegisterAttached("Enabled", typeof(bool), typeof(AutoScrollBehavior),
            new PropertyMetadata(false, OnEnabledChanged));

    /// <summary>
    /// Static state shared by every enabled viewer; the latest DragOver inside an edge band picks
    /// the viewer and the delta.
    /// </summary>
    private static DispatcherTimer? sTimer;
    private static ScrollViewer? sActiveScrollViewer;
    private static double sScrollDelta;

    public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);

    public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // On any other element the value is stored, but no handlers are attached.
        if (d is not ScrollViewer scrollViewer)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            scrollViewer.PreviewDragOver += OnDragOver;
            scrollViewer.PreviewDragLeave += OnDragLeave;
            scrollViewer.PreviewDrop += OnDragDrop;
        }
        else
        {
            scrollViewer.PreviewDragOver -= OnDragOver;
            scrollViewer.PreviewDragLeave -= OnDragLeave;
            scrollViewer.PreviewDrop -= OnDragDrop;
        }
    }

    private static void OnDragOver(object sender, DragEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
        {
            return;
        }

        var position = e.GetPosition(scrollViewer);
        var viewportHeight = scrollViewer.ActualHeight;

        // Speed grows toward the edge: at Y = 10, intensity is 0.8 and the delta is -12 per tick.
        if (position.Y < SCROLL_ZONE_SIZE)
        {
            // Near top - scroll up
            var intensity = 1.0 - (position.Y / SCROLL_ZONE_SIZE);
            sScrollDelta = -SCROLL_SPEED * intensity;
            StartScrolling(scrollViewer);
        }
        else if (position.Y > viewportHeight - SCROLL_ZONE_SIZE)
        {
            // Near bottom - scroll down
            var intensity = 1.0 - ((viewportHeight - position.Y) / SCROLL_ZONE_SIZE);
            // With a height of 400 and Y = 390, intensity is 0.8 and the delta is +12.
            sScrollDelta = SCROLL_SPEED * intensity;
            StartScrolling(scrollViewer);
        }
        else
        {
            StopScrolling();
        }
    }

    private static void OnDragLeave(object sender, DragEventArgs e)
    {
        StopScrolling();
    }

    private static void OnDragDrop(object sender, DragEventArgs e)
    {
        StopScrolling();
    }

    private static void StartScrolling(ScrollViewer scrollViewer)
    {
        sActiveScrollViewer = scrollViewer;

        // A running timer keeps ticking with the newly stored viewer and delta, so repeated
        // DragOver events never create a second timer.
        if (sTimer != null)
        {
            return;
        }

        sTimer = new DispatcherTimer(DispatcherPriority.Render)
        {
            Interval = TimeSpan.FromMilliseconds(SCROLL_INTERVAL_MS)
        };
        sTimer.Tick += OnScrollTick;
        sTimer.Start();
    }

    private static void OnScrollTick(object? sender, EventArgs e)
    {
        if (sActiveScrollViewer == null)
        {
            StopScrolling();
            return;
        }

        sActiveScrollViewer.ScrollToVerticalOffset(sActiveScrollViewer.VerticalOffset + sScrollDelta);
    }

    private static void StopScrolling()
    {
        if (sTimer == null)
        {
            return;
        }

        sTimer.Stop();
        sTimer.Tick -= OnScrollTick;
        // Clearing the timer lets the next StartScrolling build a fresh one, and the zeroed delta
        // means nothing moves until DragOver sets it again.
        sTimer = null;
        sActiveScrollViewer = null;
        sScrollDelta = 0;
    }
}
