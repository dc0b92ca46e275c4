using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using ElraVan.Hosting.Avalonia;
using Lornetec.Tabs.Avalonia.Hosting;

namespace Lornetec.CompareTool.Shell.Content;

/// <summary>
/// The shell's content area: keeps one native host per open tab whose item is native, shows the
/// selected tab's host and hides the others. A tab that leaves the list is parked (it may come back,
/// e.g. when dragged to another window) unless the store marks it closing, in which case its
/// content is disposed.
/// </summary>
internal sealed class NativeTabContentHost : Panel
{
    public static readonly StyledProperty<IList?> ItemsSourceProperty =
        AvaloniaProperty.Register<NativeTabContentHost, IList?>(nameof(ItemsSource));

    public static readonly StyledProperty<object?> SelectedItemProperty =
        AvaloniaProperty.Register<NativeTabContentHost, object?>(nameof(SelectedItem));

    // Items whose host is in Children, compared by reference like the store's keys.
    private readonly HashSet<object> mAttached = new(ReferenceEqualityComparer.Instance);
    // The host each attached item put in Children; kept here because the store may have let go of the
    // content (a closed tab's content is disposed through the store) before the panel catches up.
    private readonly Dictionary<object, NativeControlHost> mHosts = new(ReferenceEqualityComparer.Instance);
    private INotifyCollectionChanged? mObservedItems;
    private object? mVisible;
    private bool mReconcilePosted;

    public IList? ItemsSource
    {
        get => GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public object? SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public NativeContentStore Store { get; set; } = new();

    /// <summary>Whether an item of the list has native content to host.</summary>
    public Func<object, bool> IsNative { get; set; } = _ => false;

    /// <summary>The factory for an item's content, or null when the item has none.</summary>
    public Func<object, Func<INativeTabContent>?>? ContentFactory { get; set; }

    /// <summary>The content area's size in pixels, given to a host before its window is created; null when unknown.</summary>
    public Func<System.Drawing.Size?>? PreAttachSize { get; set; }

    /// <summary>While this returns true, a newly shown content does not take the focus.</summary>
    public Func<bool>? SuppressFocusOnShow { get; set; }

    public Action<string>? Log { get; set; }

    public Action<string>? LogInfo { get; set; }

    public Action<string, Exception>? LogError { get; set; }

    /// <summary>
    /// Whether the pending swap to <paramref name="item"/> will focus its content itself, so the
    /// caller should leave the focus alone.
    /// </summary>
    public bool DefersFocusToSwap(object item) =>
        mReconcilePosted &&
        ReferenceEquals(SelectedItem, item) &&
        !ReferenceEquals(mVisible, item) &&
        SuppressFocusOnShow?.Invoke() != true;

    /// <summary>Tells every hosted content that its window moved (monitor, dpi or state change).</summary>
    public void NotifyHostsMoved(string reason)
    {
        Log?.Invoke($"content hosts moved ({reason}), {mAttached.Count} attached");

        foreach (object item in mAttached.ToList())
        {
            if (Store.TryGet(item, out INativeTabContent? content))
            {
                try
                {
                    content.NotifyHostMoved();
                }
                catch (Exception ex)
                {
                    LogError?.Invoke($"content '{content.Name}' failed to follow its host ({reason})", ex);
                }
            }
        }
    }

    /// <summary>Parks every hosted content, e.g. before the window closes, so none is destroyed with it.</summary>
    public void ParkAll(string reason)
    {
        LogInfo?.Invoke($"parking {mAttached.Count} content hosts ({reason})");

        foreach (object item in mAttached.ToList())
        {
            Park(item);
        }

        mVisible = null;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == ItemsSourceProperty)
        {
            if (mObservedItems is not null)
            {
                mObservedItems.CollectionChanged -= Items_CollectionChanged;
            }

            mObservedItems = change.NewValue as INotifyCollectionChanged;

            if (mObservedItems is not null)
            {
                mObservedItems.CollectionChanged += Items_CollectionChanged;
            }

            PostReconcile();
        }
        else if (change.Property == SelectedItemProperty)
        {
            PostReconcile();
        }
    }

    private void Items_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => PostReconcile();

    // The list and the selection often change together (a swap inserts, selects and removes), so
    // one pass runs after them all.
    private void PostReconcile()
    {
        if (mReconcilePosted)
        {
            return;
        }

        mReconcilePosted = true;
        Dispatcher.UIThread.Post(Reconcile, DispatcherPriority.Background);
    }

    private void Reconcile()
    {
        mReconcilePosted = false;

        IReadOnlyList<object> items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        var closing = new HashSet<object>(mAttached.Where(Store.IsClosing), ReferenceEqualityComparer.Instance);
        NativeContentReconciler.Result result =
            NativeContentReconciler.Reconcile(items, IsNative, mAttached, closing, SelectedItem);

        foreach (object item in result.ToPark)
        {
            Park(item);
        }

        foreach (object item in result.ToDispose)
        {
            Detach(item);
            Store.Dispose(item);
            Log?.Invoke("content of a closed tab disposed");
        }

        foreach (object item in result.ToAttach)
        {
            Attach(item);
        }

        Show(result.VisibleItem);
    }

    private void Attach(object item)
    {
        Func<INativeTabContent>? factory = ContentFactory?.Invoke(item);

        if (factory is null)
        {
            return;
        }

        try
        {
            INativeTabContent content = Store.GetOrCreate(item, factory);
            NativeControlHost? host = content.Host;

            if (host is null)
            {
                return;
            }

            // A host is sized once, before its window exists, so it does not first appear at one pixel.
            if (Store.TryClaimPreSize(item) &&
                PreAttachSize?.Invoke() is { } size &&
                host is INativeContentHost native)
            {
                native.TryApplyInitialSize(size);
            }

            host.IsVisible = false;
            Children.Add(host);
            mHosts[item] = host;
            mAttached.Add(item);
            Log?.Invoke($"content '{content.Name}' attached");
            Dispatcher.UIThread.Post(content.OnPresented, DispatcherPriority.Background);
        }
        catch (Exception ex)
        {
            LogError?.Invoke("tab content could not be attached", ex);
        }
    }

    private void Park(object item)
    {
        if (Store.TryGet(item, out INativeTabContent? content))
        {
            content.Park();
            Log?.Invoke($"content '{content.Name}' parked");
        }

        Detach(item);
    }

    // Takes the item's host out of the panel.
    private void Detach(object item)
    {
        if (mHosts.Remove(item, out NativeControlHost? host))
        {
            Children.Remove(host);
        }

        mAttached.Remove(item);

        if (ReferenceEquals(mVisible, item))
        {
            mVisible = null;
        }
    }

    private void Show(object? visible)
    {
        foreach (KeyValuePair<object, NativeControlHost> attached in mHosts)
        {
            attached.Value.IsVisible = ReferenceEquals(attached.Key, visible);
        }

        if (ReferenceEquals(mVisible, visible))
        {
            return;
        }

        mVisible = visible;

        if (visible is null || !Store.TryGet(visible, out INativeTabContent? shown))
        {
            return;
        }

        // While a menu waits for a click, the content must not take the focus from it.
        if (SuppressFocusOnShow?.Invoke() != true)
        {
            shown.Focus();
        }

        Dispatcher.UIThread.Post(shown.OnBecameVisible, DispatcherPriority.Background);
    }
}
