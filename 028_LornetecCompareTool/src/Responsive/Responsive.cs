/*
 * Classifies FrameworkElements as Small, Medium or Large from the ActualWidth and ActualHeight of
 * their scope, which is the hosting Window or else the root visual of their presentation source.
 * Each element then gets a Margin, Width, Height and FontSize chosen from per-class attached
 * values. Setting EnableResponsiveMargin or EnableSizeClass to true finds the scope, records the
 * element as a subscriber in ScopeRegistry, weakly listens to the scope's SizeChanged and runs
 * Apply. A resize restarts a per-scope DispatcherTimer; its tick, like the first Notify, stores
 * the scope's class from the global breakpoints and re-applies every alive subscriber. Changing a
 * breakpoint or per-class value re-runs Apply for that one element, and scopes not yet laid out
 * are retried at Render priority.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lornetec.CompareTool.Responsive;

public static class Responsive
{
    /// <summary>
    /// Large is the default of the read-only SizeClass property, so an element reads as Large until
    /// Apply first classifies it.
    /// </summary>
    public enum SizeClass
    {
        Small,
        Medium,
        Large
    }

    /// <summary>
    /// All needs both width and height to reach a threshold, Any needs either one; for an element,
    /// Any only takes effect when GlobalBreakMode is also Any (see ComputeSizeClass).
    /// </summary>
    public enum BreakMode
    {
        Any,
        All
    }

    /// <summary>
    /// Changing this to true hooks the element to its scope; changing it to false only detaches the
    /// Loaded and Unloaded handlers and leaves the current margin, size and class as they are.
    /// </summary>
    public static readonly DependencyProperty EnableResponsiveMarginProperty = DependencyProperty.RegisterAttached(
        "EnableResponsiveMargin", typeof(bool), typeof(Responsive),
        new PropertyMetadata(false, OnEnableResponsiveMarginChanged));

    /// <summary>
    /// Shares the enable callback, so it hooks the element exactly like EnableResponsiveMargin; the
    /// only difference is that Apply's margin step reads EnableResponsiveMargin alone.
    /// </summary>
    public static readonly DependencyProperty EnableSizeClassProperty = DependencyProperty.RegisterAttached(
        "EnableSizeClass", typeof(bool), typeof(Responsive),
        new PropertyMetadata(false, OnEnableResponsiveMarginChanged));

    /// <summary>
    /// NaN means unset, and ComputeSizeClass then uses GlobalBreakpointWidth; any change re-runs
    /// Apply for the element.
    /// </summary>
    public static readonly DependencyProperty BreakpointProperty = DependencyProperty.RegisterAttached(
        "Breakpoint", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    // width가 Breakpoint 이상이더라도 height가 이 값보다 작으면 Large에서 Medium으로 down합니다.
    public static readonly DependencyProperty BreakpointHeightProperty = DependencyProperty.RegisterAttached(
        "BreakpointHeight", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    /// <summary>
    /// NaN falls back to GlobalMediumBreakpointWidth, the width at or above which the element is at
    /// least Medium.
    /// </summary>
    public static readonly DependencyProperty MediumBreakpointProperty = DependencyProperty.RegisterAttached(
        "MediumBreakpoint", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    // width가 MediumBreakpoint 이상이더라도 height가 이 값보다 작으면 Medium에서 Small로 down합니다.
    public static readonly DependencyProperty MediumBreakpointHeightProperty = DependencyProperty.RegisterAttached(
        "MediumBreakpointHeight", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    /// <summary>
    /// Defaults to All; an element's Any is overridden to All whenever GlobalBreakMode is All.
    /// </summary>
    public static readonly DependencyProperty BreakModeProperty = DependencyProperty.RegisterAttached(
        "BreakMode", typeof(BreakMode), typeof(Responsive),
        new PropertyMetadata(BreakMode.All, OnPropertyChanged));

    /// <summary>
    /// An all-zero Thickness counts as unset in PickMarginWithFallback, so a zero margin can never
    /// be chosen for a class; another class's margin or the current margin is used instead.
    /// </summary>
    public static readonly DependencyProperty SmallMarginProperty = DependencyProperty.RegisterAttached(
        "SmallMargin", typeof(Thickness), typeof(Responsive),
        new PropertyMetadata(new Thickness(0), OnValueChanged));

    public static readonly DependencyProperty MediumMarginProperty = DependencyProperty.RegisterAttached(
        "MediumMargin", typeof(Thickness), typeof(Responsive),
        new PropertyMetadata(new Thickness(0), OnValueChanged));

    public static readonly DependencyProperty LargeMarginProperty = DependencyProperty.RegisterAttached(
        "LargeMargin", typeof(Thickness), typeof(Responsive),
        new PropertyMetadata(new Thickness(0), OnValueChanged));

    /// <summary>
    /// NaN means unset for this class; when all three widths are NaN, Apply leaves Width untouched.
    /// </summary>
    public static readonly DependencyProperty SmallWidthProperty = DependencyProperty.RegisterAttached(
        "SmallWidth", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty MediumWidthProperty = DependencyProperty.RegisterAttached(
        "MediumWidth", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty LargeWidthProperty = DependencyProperty.RegisterAttached(
        "LargeWidth", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    /// <summary>
    /// Same NaN rules as the widths, applied to Height.
    /// </summary>
    public static readonly DependencyProperty SmallHeightProperty = DependencyProperty.RegisterAttached(
        "SmallHeight", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty MediumHeightProperty = DependencyProperty.RegisterAttached(
        "MediumHeight", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty LargeHeightProperty = DependencyProperty.RegisterAttached(
        "LargeHeight", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    /// <summary>
    /// When all three font sizes are NaN, Apply returns before reading or writing any font size.
    /// </summary>
    public static readonly DependencyProperty SmallFontSizeProperty = DependencyProperty.RegisterAttached(
        "SmallFontSize", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty MediumFontSizeProperty = DependencyProperty.RegisterAttached(
        "MediumFontSize", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));

    public static readonly DependencyProperty LargeFontSizeProperty = DependencyProperty.RegisterAttached(
        "LargeFontSize", typeof(double), typeof(Responsive),
        new PropertyMetadata(double.NaN, OnPropertyChanged));


    // ReSharper disable once InconsistentNaming
    private static readonly DependencyPropertyKey SizeClassPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "SizeClass",
            typeof(SizeClass),
            typeof(Responsive),
            new PropertyMetadata(SizeClass.Large));

    /// <summary>
    /// Public read-only view; only SetSizeClass writes it, through the private key.
    /// </summary>
    public static readonly DependencyProperty SizeClassProperty = SizeClassPropertyKey.DependencyProperty;

    // ReSharper disable once InconsistentNaming
    private static readonly DependencyPropertyKey IsSmallPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "IsSmall",
            typeof(bool),
            typeof(Responsive),
            new PropertyMetadata(false));

    // ReSharper disable once InconsistentNaming
    private static readonly DependencyPropertyKey IsMediumPropertyKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "IsMedium",
            typeof(bool),
            typeof(Responsive),
            new PropertyMetadata(false));

    // ReSharper disable once InconsistentNaming
    private static readonly DependencyPropertyKey IsLargePropertyKey =
        DependencyProperty.RegisterAttachedReadOnly(
            "IsLarge",
            typeof(bool),
            typeof(Responsive),
            new PropertyMetadata(true));

    /// <summary>
    /// After SetSizeClass exactly one of these three is true; their defaults match the Large
    /// default of SizeClass.
    /// </summary>
    public static readonly DependencyProperty IsSmallProperty = IsSmallPropertyKey.DependencyProperty;
    public static readonly DependencyProperty IsMediumProperty = IsMediumPropertyKey.DependencyProperty;
    public static readonly DependencyProperty IsLargeProperty = IsLargePropertyKey.DependencyProperty;

    // global breakpoints
    public static double GlobalBreakpointWidth { get; set; } = 1200;
    /// <summary>
    /// The globals are read at each classification, not watched, so changing them reclassifies
    /// nothing until the next Notify, debounced resize or Apply; with the defaults and All mode a
    /// 1000x600 scope is Medium, since 1000 &lt; 1200 but 1000 ≥ 900 and 600 ≥ 520.
    /// </summary>
    public static double GlobalBreakpointHeight { get; set; } = 700;
    public static double GlobalMediumBreakpointWidth { get; set; } = 900;
    public static double GlobalMediumBreakpointHeight { get; set; } = 520;
    /// <summary>
    /// Classify uses it directly; ComputeSizeClass uses it only to downgrade an element's Any to
    /// All.
    /// </summary>
    public static BreakMode GlobalBreakMode { get; set; } = BreakMode.All;

    public static void SetEnableResponsiveMargin(DependencyObject d, bool v) =>
        d.SetValue(EnableResponsiveMarginProperty, v);

    public static bool GetEnableResponsiveMargin(DependencyObject d) =>
        (bool)d.GetValue(EnableResponsiveMarginProperty);

    public static void SetEnableSizeClass(DependencyObject d, bool v) => d.SetValue(EnableSizeClassProperty, v);
    public static bool GetEnableSizeClass(DependencyObject d) => (bool)d.GetValue(EnableSizeClassProperty);

    public static void SetBreakpoint(DependencyObject d, double v) => d.SetValue(BreakpointProperty, v);
    public static double GetBreakpoint(DependencyObject d) => (double)d.GetValue(BreakpointProperty);

    public static void SetBreakpointHeight(DependencyObject d, double v) => d.SetValue(BreakpointHeightProperty, v);
    public static double GetBreakpointHeight(DependencyObject d) => (double)d.GetValue(BreakpointHeightProperty);

    public static void SetMediumBreakpoint(DependencyObject d, double v) => d.SetValue(MediumBreakpointProperty, v);
    public static double GetMediumBreakpoint(DependencyObject d) => (double)d.GetValue(MediumBreakpointProperty);

    public static void SetMediumBreakpointHeight(DependencyObject d, double v) =>
        d.SetValue(MediumBreakpointHeightProperty, v);

    public static double GetMediumBreakpointHeight(DependencyObject d) =>
        (double)d.GetValue(MediumBreakpointHeightProperty);

    public static void SetBreakMode(DependencyObject d, BreakMode v) => d.SetValue(BreakModeProperty, v);
    public static BreakMode GetBreakMode(DependencyObject d) => (BreakMode)d.GetValue(BreakModeProperty);

    public static void SetSmallMargin(DependencyObject d, Thickness v) => d.SetValue(SmallMarginProperty, v);
    public static Thickness GetSmallMargin(DependencyObject d) => (Thickness)d.GetValue(SmallMarginProperty);

    public static void SetMediumMargin(DependencyObject d, Thickness v) => d.SetValue(MediumMarginProperty, v);
    public static Thickness GetMediumMargin(DependencyObject d) => (Thickness)d.GetValue(MediumMarginProperty);

    public static void SetLargeMargin(DependencyObject d, Thickness v) => d.SetValue(LargeMarginProperty, v);
    public static Thickness GetLargeMargin(DependencyObject d) => (Thickness)d.GetValue(LargeMarginProperty);

    public static void SetSmallWidth(DependencyObject d, double v) => d.SetValue(SmallWidthProperty, v);
    public static double GetSmallWidth(DependencyObject d) => (double)d.GetValue(SmallWidthProperty);

    public static void SetMediumWidth(DependencyObject d, double v) => d.SetValue(MediumWidthProperty, v);
    public static double GetMediumWidth(DependencyObject d) => (double)d.GetValue(MediumWidthProperty);

    public static void SetLargeWidth(DependencyObject d, double v) => d.SetValue(LargeWidthProperty, v);
    public static double GetLargeWidth(DependencyObject d) => (double)d.GetValue(LargeWidthProperty);

    public static void SetSmallHeight(DependencyObject d, double v) => d.SetValue(SmallHeightProperty, v);
    public static double GetSmallHeight(DependencyObject d) => (double)d.GetValue(SmallHeightProperty);

    public static void SetMediumHeight(DependencyObject d, double v) => d.SetValue(MediumHeightProperty, v);
    public static double GetMediumHeight(DependencyObject d) => (double)d.GetValue(MediumHeightProperty);

    public static void SetLargeHeight(DependencyObject d, double v) => d.SetValue(LargeHeightProperty, v);
    public static double GetLargeHeight(DependencyObject d) => (double)d.GetValue(LargeHeightProperty);

    public static void SetSmallFontSize(DependencyObject d, double v) => d.SetValue(SmallFontSizeProperty, v);
    public static double GetSmallFontSize(DependencyObject d) => (double)d.GetValue(SmallFontSizeProperty);

    public static void SetMediumFontSize(DependencyObject d, double v) => d.SetValue(MediumFontSizeProperty, v);
    public static double GetMediumFontSize(DependencyObject d) => (double)d.GetValue(MediumFontSizeProperty);

    public static void SetLargeFontSize(DependencyObject d, double v) => d.SetValue(LargeFontSizeProperty, v);
    public static double GetLargeFontSize(DependencyObject d) => (double)d.GetValue(LargeFontSizeProperty);

    /// <summary>
    /// Read-only properties expose getters only, since values are written through the private keys.
    /// </summary>
    public static SizeClass GetSizeClass(DependencyObject d) => (SizeClass)d.GetValue(SizeClassProperty);
    public static bool GetIsSmall(DependencyObject d) => (bool)d.GetValue(IsSmallProperty);
    public static bool GetIsMedium(DependencyObject d) => (bool)d.GetValue(IsMediumProperty);
    public static bool GetIsLarge(DependencyObject d) => (bool)d.GetValue(IsLargeProperty);

    /// <summary>
    /// Shared callback of both enable flags: it hooks the element to its scope now and subscribes
    /// Loaded so it is hooked again whenever it is loaded later.
    /// </summary>
    private static void OnEnableResponsiveMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Classification needs a FrameworkElement for FindScope, Loaded and the sized properties,
        // so other objects are ignored.
        if (d is not FrameworkElement fe) return;

        if ((bool)e.NewValue)
        {
            // The flag may be set before the element is in a visual tree, and Loaded is what
            // registers it once it joins one.
            fe.Loaded += OnLoaded;
            fe.Unloaded += OnUnloaded;

            var scope = FindScope(fe);
            if (scope is not null)
            {
                // The scope is hooked before Apply so resize handling and the deferred Notify are
                // in place for it.
                MarkScopeHooked(scope, true);
                ScopeRegistry.AddSubscriber(scope, fe);
                Apply(fe, scope);
            }
            else
            {
                // FindScope()로 scope를 찾지 못하는 케이스가 있음
                // Window도 아니고, RootVisual도 FrameworkElement가 아닌 경우
                // 보다 확실하게 스코프를 찾기 위해서 다음 루프에서 FindScope() 호출
                fe.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // One retry after the pending render work; if the scope is still missing, the
                    // Loaded handler does the hooking instead.
                    var s = FindScope(fe);
                    if (s is not null)
                    {
                        MarkScopeHooked(s, true);
                        ScopeRegistry.AddSubscriber(s, fe);
                        Apply(fe, s);
                    }
                }), DispatcherPriority.Render);
            }
        }
        else
        {
            // Disabling removes only these two handlers; no scope handler or registry entry is
            // touched here.
            fe.Loaded -= OnLoaded;
            fe.Unloaded -= OnUnloaded;
        }
    }

    /// <summary>
    /// Runs on every load, so an element moved into another window registers with that window's
    /// scope.
    /// </summary>
    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe)
        {
            var scope = FindScope(fe);
            if (scope is not null)
            {
                MarkScopeHooked(scope, true);
                ScopeRegistry.AddSubscriber(scope, fe);
                Apply(fe, scope);
            }
        }
    }

    /// <summary>
    /// Called with true for each subscriber that hooks a scope, so the steps in the true branch
    /// must tolerate repeats on the same scope.
    /// </summary>
    private static void MarkScopeHooked(FrameworkElement scope, bool v)
    {
        if (v)
        {
            // The weak event manager lets the scope be collected even though a static method
            // handles its SizeChanged.
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.AddHandler(
                scope,
                nameof(FrameworkElement.SizeChanged), OnScopeSizeChanged);

            var dt = ScopeRegistry.Debouncer(scope);
            // Removing before adding keeps Debounced attached once per timer even when many
            // subscribers hook the same scope.
            dt.Tick -= Debounced;
            // Debounced is one static handler for all timers, so the timer's Tag is how it finds
            // its scope.
            dt.Tag = scope;
            dt.Tick += Debounced;

            // Posted at Render priority so the first classification of all subscribers runs after
            // layout has sized the scope.
            scope.Dispatcher.BeginInvoke(new Action(() => { Notify(scope); }),
                DispatcherPriority.Render);
        }
        else
        {
            WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(
                scope, nameof(FrameworkElement.SizeChanged), OnScopeSizeChanged);
        }
    }

    /// <summary>
    /// Reclassifies the scope and every live subscriber.
    /// </summary>
    private static void Notify(FrameworkElement scope)
    {
        // A scope with no size yet reschedules this method for each Render pass until layout gives
        // it a width and height.
        if (scope.ActualWidth <= 0 || scope.ActualHeight <= 0)
        {
            scope.Dispatcher.BeginInvoke(new Action(() => { Notify(scope); }),
                DispatcherPriority.Render);
            return;
        }

        // Under 4 units on a side nothing is reclassified and the stored class is kept, unlike
        // Apply, which clears it.
        if (IsSmallScope(scope))
        {
            return;
        }

        // The scope's own class always uses the global breakpoints, never any element's.
        var sizeClass = ComputeScopeSizeClass(scope);
        // Every subscriber is reclassified by its own breakpoints, which may be crossed while the
        // scope's class stays the same.
        ScopeRegistry.SetLastClass(scope, sizeClass);

        foreach (var sub in ScopeRegistry.AliveSubscribers(scope))
            Apply(sub, scope);
    }

    /// <summary>
    /// Fires on each scope resize; Stop then Start restarts the interval, so a burst of resizes
    /// yields a single Tick after the last one.
    /// </summary>
    private static void OnScopeSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is not FrameworkElement scope) return;

        var dt = ScopeRegistry.Debouncer(scope);
        dt.Stop();
        dt.Start();
    }

    private static void Debounced(object sender, EventArgs _)
    {
        if (sender is not DispatcherTimer dt) return;
        if (dt.Tag is not FrameworkElement scope) return;
        // Stopping makes each tick one-shot until the next SizeChanged restarts the timer.
        dt.Stop();

        var w = scope.ActualWidth;
        var h = scope.ActualHeight;

        // Same small-scope rule as Notify: the stored class and the subscribers are left as they
        // are.
        if (IsSmallScope(scope))
        {
            return;
        }

        var sizeClass = ComputeScopeSizeClass(scope);

        ScopeRegistry.SetLastClass(scope, sizeClass);

        foreach (var sub in ScopeRegistry.AliveSubscribers(scope))
            Apply(sub, scope);
    }

    /// <summary>
    /// Scope class from its actual size and the globals only; used by Notify and Debounced.
    /// </summary>
    private static SizeClass ComputeScopeSizeClass(FrameworkElement scope)
    {
        var w = scope.ActualWidth;
        var h = scope.ActualHeight;

        return Classify(w, h);
    }

    /// <summary>
    /// Strict comparison with 4: a 3x800 scope is small, a 4x4 scope is not.
    /// </summary>
    private static bool IsSmallScope(FrameworkElement scope)
    {
        return scope.ActualWidth < 4 || scope.ActualHeight < 4;
    }

    /// <summary>
    /// Returns the class last stored by Notify or Debounced, or null after Apply cleared it for a
    /// collapsed scope.
    /// </summary>
    internal static SizeClass? GetScopeSizeClass(FrameworkElement scope)
    {
        return ScopeRegistry.LastClass(scope);
    }

    /// <summary>
    /// Example with defaults and All: 1300x650 fails Large because 650 &lt; 700, then passes Medium
    /// since 1300 ≥ 900 and 650 ≥ 520, giving Medium; under Any, 800x750 is Large because 750 ≥
    /// 700.
    /// </summary>
    public static SizeClass Classify(double width, double height)
    {
        // Each threshold is inclusive, so a width exactly equal to the breakpoint counts as
        // reaching it.
        static bool Ok(BreakMode mode, double w, double h, double breakWidth, double breakHeight)
        {
            return mode == BreakMode.All
                ? (w >= breakWidth && h >= breakHeight)
                : (w >= breakWidth || h >= breakHeight);
        }

        if (Ok(GlobalBreakMode, width, height, GlobalBreakpointWidth, GlobalBreakpointHeight))
            return SizeClass.Large;

        return Ok(GlobalBreakMode, width, height, GlobalMediumBreakpointWidth, GlobalMediumBreakpointHeight)
            ? SizeClass.Medium
            : SizeClass.Small;
    }

    /// <summary>
    /// Removes the scope's SizeChanged handler when this element unloads.
    /// </summary>
    private static void OnUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement fe) return;
        // 굳이 Unhook하지 않아도 Detached일 경우 FindScope가 null을 리턴해서 어차피 아무것도 수행하지 않음.
        Unhook(fe);
    }

    /// <summary>
    /// Margin values re-run Apply whether or not the element is hooked, so setting one on an
    /// unhooked element in a scope still applies once.
    /// </summary>
    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement fe) Apply(fe);
    }

    /// <summary>
    /// Same effect as OnValueChanged, used by the breakpoint, mode, size and font properties.
    /// </summary>
    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement fe) Apply(fe);
    }

    /// <summary>
    /// The scope is looked up again when not passed; with no scope, nothing is removed.
    /// </summary>
    private static void Unhook(FrameworkElement fe, FrameworkElement? scope = null)
    {
        scope ??= FindScope(fe);
        if (scope == null) return;

        WeakEventManager<FrameworkElement, SizeChangedEventArgs>.RemoveHandler(
            scope, nameof(FrameworkElement.SizeChanged), OnScopeSizeChanged);
    }

    /// <summary>
    /// Prefers the hosting Window; otherwise uses the root visual of the element's presentation
    /// source when that is a FrameworkElement, else returns null.
    /// </summary>
    private static FrameworkElement FindScope(FrameworkElement fe)
    {
        return Window.GetWindow(fe) ?? PresentationSource.FromVisual(fe)?.RootVisual as FrameworkElement;
    }

    /// <summary>
    /// Same rule as the local Ok in Classify, used for per-element classification.
    /// </summary>
    private static bool Range(BreakMode mode, double width, double height, double breakWidth, double breakHeight)
    {
        return mode == BreakMode.Any ? width >= breakWidth || height >= breakHeight : width >= breakWidth && height >= breakHeight;
    }

    /// <summary>
    /// Example: scope 1000x600, element Breakpoint 950 and other values NaN, mode All: Large needs
    /// 1000 ≥ 950 and 600 ≥ 700, which fails; Medium needs 1000 ≥ 900 and 600 ≥ 520, which passes,
    /// giving Medium.
    /// </summary>
    private static SizeClass ComputeSizeClass(FrameworkElement scope, FrameworkElement element)
    {
        double width = scope.ActualWidth;
        double height = scope.ActualHeight;

        double elementBreakpoint = GetBreakpoint(element);
        if (double.IsNaN(elementBreakpoint)) elementBreakpoint = GlobalBreakpointWidth;

        double elementBreakpointHeight = GetBreakpointHeight(element);
        if (double.IsNaN(elementBreakpointHeight)) elementBreakpointHeight = GlobalBreakpointHeight;

        double mediumBreakpoint = GetMediumBreakpoint(element);
        if (double.IsNaN(mediumBreakpoint)) mediumBreakpoint = GlobalMediumBreakpointWidth;

        double mediumBreakpointHeight = GetMediumBreakpointHeight(element);
        if (double.IsNaN(mediumBreakpointHeight)) mediumBreakpointHeight = GlobalMediumBreakpointHeight;

        var breakMode = GetBreakMode(element);

        // An element can only loosen to Any when the global mode is Any; an element All under a
        // global Any stays All.
        if (breakMode == BreakMode.Any && GlobalBreakMode == BreakMode.All) breakMode = BreakMode.All;

        if (Range(breakMode, width, height, elementBreakpoint, elementBreakpointHeight))
            return SizeClass.Large;

        return Range(breakMode, width, height, mediumBreakpoint, mediumBreakpointHeight)
            ? SizeClass.Medium
            : SizeClass.Small;
    }

    /// <summary>
    /// Writes all four read-only values so SizeClass and the three flags always agree.
    /// </summary>
    private static void SetSizeClass(FrameworkElement fe, SizeClass sizeClass)
    {
        fe.SetValue(SizeClassPropertyKey, sizeClass);
        fe.SetValue(IsSmallPropertyKey, sizeClass == SizeClass.Small);
        fe.SetValue(IsMediumPropertyKey, sizeClass == SizeClass.Medium);
        fe.SetValue(IsLargePropertyKey, sizeClass == SizeClass.Large);
    }

    /// <summary>
    /// The scope is resolved when not given. The class comes from the element's own breakpoints.
    /// </summary>
    private static void Apply(FrameworkElement fe, FrameworkElement scope = null)
    {
        // Callers from property callbacks pass no scope, so it is resolved here.
        if (scope == null)
        {
            scope = FindScope(fe);
        }

        // An element outside any tree is left unchanged; Loaded will apply it later if it is
        // hooked.
        if (scope == null) return;

        // Same deferral as in Notify. The retry classifies the element once the scope is laid out.
        if (scope.ActualWidth <= 0 || scope.ActualHeight <= 0)
        {
            scope.Dispatcher.BeginInvoke(new Action(() => { Apply(fe, scope); }),
                DispatcherPriority.Render);
            return;
        }

        // Small 상태에서는 Responsive를 적용하지 않음(모든 Margin, FontSize 관련 자원들을 무시)
        if (IsSmallScope(scope))
        {
            // Clearing the last class records that the scope has no class while it is collapsed;
            // Notify and Debounced push a class to every subscriber again at the next real size.
            ScopeRegistry.SetLastClass(scope, null);
            return;
        }

        // The element's own Breakpoint values (falling back to the globals) decide its class.
        var sizeClass = ComputeSizeClass(scope, fe);

        // Nothing to do when the class is unchanged and the element sets no margin, width, height
        // or font value; the Large default means an element that only enables SizeClass in a Large
        // scope ends here at once.
        if (GetSizeClass(fe) == sizeClass &&
            !GetEnableResponsiveMargin(fe) &&
            double.IsNaN(GetSmallWidth(fe)) &&
            double.IsNaN(GetMediumWidth(fe)) &&
            double.IsNaN(GetLargeWidth(fe)) &&
            double.IsNaN(GetSmallHeight(fe)) &&
            double.IsNaN(GetMediumHeight(fe)) &&
            double.IsNaN(GetLargeHeight(fe)) &&
            double.IsNaN(GetSmallFontSize(fe)) &&
            double.IsNaN(GetMediumFontSize(fe)) &&
            double.IsNaN(GetLargeFontSize(fe)))
            return;

        // Written even when only the metrics need applying; setting an equal value raises no
        // change.
        SetSizeClass(fe, sizeClass);

        if (GetEnableResponsiveMargin(fe))
        {
            // Falls back to the current Margin when every class margin is all zeros, so the margin
            // then stays as it is.
            var margin = PickMarginWithFallback(sizeClass,
                GetLargeMargin(fe), GetMediumMargin(fe), GetSmallMargin(fe),
                fe.Margin);

            // Assigned only when different, avoiding a needless layout pass.
            if (!AreEqual(fe.Margin, margin))
                fe.Margin = margin;
        }


        double largeWidth = GetLargeWidth(fe);
        double mediumWidth = GetMediumWidth(fe);
        double smallWidth = GetSmallWidth(fe);

        // When no width is set for any class, this yields the current Width, which may be NaN
        // (Auto) and is then skipped below.
        double targetWidth = PickMetricWithSmaller(sizeClass,
            largeWidth, mediumWidth, smallWidth,
            fe.Width);

        // A NaN current Width compares unequal to any number, so a chosen width is always written
        // over an Auto width.
        if (!double.IsNaN(targetWidth) && fe.Width != targetWidth)
            fe.Width = targetWidth;


        double largeHeight = GetLargeHeight(fe);
        double mediumHeight = GetMediumHeight(fe);
        double smallHeight = GetSmallHeight(fe);

        double targetHeight = PickMetricWithSmaller(sizeClass,
            largeHeight, mediumHeight, smallHeight,
            fe.Height);

        if (!double.IsNaN(targetHeight) && fe.Height != targetHeight)
            fe.Height = targetHeight;


        double largeFontSize = GetLargeFontSize(fe);
        double mediumFontSize = GetMediumFontSize(fe);
        double smallFontSize = GetSmallFontSize(fe);
        // No font value set means the element's font size is never read or written here.
        if (double.IsNaN(largeFontSize) && double.IsNaN(mediumFontSize) && double.IsNaN(smallFontSize)) return;

        double currentFontSize = GetCurrentFontSize(fe);

        double targetFontSize = PickMetricWithSmaller(sizeClass,
            largeFontSize, mediumFontSize, smallFontSize,
            currentFontSize);

        // A difference of 0.01 or less is treated as equal to avoid rewriting nearly identical
        // sizes.
        if (double.IsNaN(targetFontSize) || Math.Abs(targetFontSize - currentFontSize) <= 0.01) return;

        SetCurrentFontSize(fe, targetFontSize);
    }

    /// <summary>
    /// Exact field comparison; any change in one side counts as different.
    /// </summary>
    private static bool AreEqual(Thickness a, Thickness b)
    {
        return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
    }

    /// <summary>
    /// A NaN size is ignored, so no font size is ever set to NaN.
    /// </summary>
    private static void SetCurrentFontSize(FrameworkElement element, double size)
    {
        if (double.IsNaN(size)) return;
        switch (element)
        {
            // Controls and TextBlocks get their own FontSize property set directly.
            case Control control:
                if (control.FontSize != size) control.FontSize = size;
                break;
            case TextBlock tb:
                if (tb.FontSize != size) tb.FontSize = size;
                break;
            // Other elements get Control.FontSizeProperty set as a value on them; 12.0 is the
            // comparison value when the read value is not a double.
            default:
                double current = (element.GetValue(Control.FontSizeProperty) as double?) ?? 12.0;
                if (current != size) element.SetValue(Control.FontSizeProperty, size);
                break;
        }
    }

    /// <summary>
    /// Tries the element's own class first, then neighbours: Large→Medium→Small,
    /// Medium→Large→Small, Small→Medium→Large. Example: Medium with MediumMargin zero and
    /// LargeMargin 10 gives 10.
    /// </summary>
    private static Thickness PickMarginWithFallback(SizeClass size,
        Thickness largeMargin, Thickness mediumMargin, Thickness smallMargin,
        Thickness currentMargin)
    {
        return size switch
        {
            SizeClass.Large => !IsUnset(largeMargin) ? largeMargin :
                !IsUnset(mediumMargin) ? mediumMargin :
                !IsUnset(smallMargin) ? smallMargin : currentMargin,
            SizeClass.Medium => !IsUnset(mediumMargin) ? mediumMargin :
                !IsUnset(largeMargin) ? largeMargin :
                !IsUnset(smallMargin) ? smallMargin : currentMargin,
            _ => !IsUnset(smallMargin) ? smallMargin :
                !IsUnset(mediumMargin) ? mediumMargin :
                !IsUnset(largeMargin) ? largeMargin : currentMargin
        };
    }

    /// <summary>
    /// Same fallback order as the margins, with NaN as unset. Example: Small with only LargeWidth
    /// 300 set gives 300; with nothing set it returns currentValue.
    /// </summary>
    private static double PickMetricWithSmaller(SizeClass size,
        double largeMetric, double mediumMetric, double smallMetric,
        double currentValue)
    {
        return size switch
        {
            SizeClass.Large => !double.IsNaN(largeMetric) ? largeMetric :
                !double.IsNaN(mediumMetric) ? mediumMetric :
                !double.IsNaN(smallMetric) ? smallMetric : currentValue,
            SizeClass.Medium => !double.IsNaN(mediumMetric) ? mediumMetric :
                !double.IsNaN(largeMetric) ? largeMetric :
                !double.IsNaN(smallMetric) ? smallMetric : currentValue,
            _ => !double.IsNaN(smallMetric) ? smallMetric :
                !double.IsNaN(mediumMetric) ? mediumMetric :
                !double.IsNaN(largeMetric) ? largeMetric : currentValue
        };
    }

    /// <summary>
    /// A Thickness whose four sides are all 0 counts as unset.
    /// </summary>
    private static bool IsUnset(Thickness t) => t.Left == 0 && t.Top == 0 && t.Right == 0 && t.Bottom == 0;

    /// <summary>
    /// Reads the font size the same way SetCurrentFontSize writes it, so the 0.01 comparison in
    /// Apply compares like with like.
    /// </summary>
    private static double GetCurrentFontSize(FrameworkElement element)
    {
        switch (element)
        {
            case Control control:
                return control.FontSize;
            case TextBlock tb:
                return tb.FontSize;
            default:
            {
                object val = element.GetValue(Control.FontSizeProperty);
                return val is double size ? size : 12.0;
            }
        }
    }
}
