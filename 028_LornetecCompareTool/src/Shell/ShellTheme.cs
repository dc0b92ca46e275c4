/*
 * Builds the shell's look in code: a fixed palette of opaque brushes, styles added to a caller's
 * `Styles` collection, and resource values written into a caller's dictionary. `Apply` adds a
 * height rule for chrome grids, a matching set of styles for each of the two button classes, and
 * the menu flyout's frame. Each button state is styled twice, on the button and on its template's
 * `ContentPresenter`, through `AddButtonStyle`. `ApplyTabMenuButton` works separately and only
 * fills resource keys for the tab menu button.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace Lornetec.CompareTool.Shell;

/// <summary>
/// Brand palette and the shell's shared button styling, including the small square icon buttons
/// (which do not move when pressed) and the tab menu button's resources.
/// </summary>
internal static class ShellTheme
{
    /// <summary>
    /// Class names that markup or code put on controls so the selectors below match them.
    /// </summary>
    public const string ToolbarClass = "toolbar";
    public const string CaptionClass = "caption";
    public const string ChromeHeightClass = "chrome-height";
    /// <summary>
    /// Key of a resource looked up at runtime. The chrome grid's height follows it, and nothing
    /// here defines it.
    /// </summary>
    public const string ChromeHeightKey = "ShellChromeHeight";
    /// <summary>
    /// The pop-out size also sizes the tab menu button in `ApplyTabMenuButton`.
    /// </summary>
    public const double PopOutButtonWidth = 40.0;
    public const double PopOutButtonHeight = 40.0;
    public const double LogsButtonWidth = 33.0;
    public const double LogsButtonHeight = 36.0;
    public const double CaptionButtonSize = 30.0;
    public const double ToolbarButtonWidth = 36.0;
    public const double ToolbarButtonHeight = 38.0;
    public const double IconButtonPadding = 8.0;
    public const double MinTitleBarDragGap = 44.0;
    /// <summary>
    /// The negative top value lifts the tab menu button 4 units, and the left value sets it 7 units
    /// in.
    /// </summary>
    private static readonly Thickness TabMenuButtonMargin = new Thickness(7.0, -4.0, 0.0, 0.0);

    /// <summary>
    /// Each brush is built once and then shared by every style that uses it.
    /// </summary>
    public static IBrush VeryDark { get; } = Color(10, 43, 92);
    public static IBrush Medium { get; } = Color(30, 87, 152);
    public static IBrush Main { get; } = Color(79, 156, 212);
    public static IBrush Light { get; } = Color(140, 196, 234);
    public static IBrush TintedDark { get; } = Color(210, 235, 247);
    public static IBrush TintedLight { get; } = Color(232, 244, 249);
    public static IBrush AlmostBlack { get; } = Color(42, 42, 42);
    public static IBrush Disabled { get; } = Color(170, 170, 170);
    public static IBrush White { get; } = Color(255, 255, 255);

    /// <summary>
    /// Hover keeps the background clear, so pointing at a button changes only its foreground to
    /// `Main`.
    /// </summary>
    private static IBrush HoverBackground => Brushes.Transparent;

    private static IBrush PressedBackground => TintedDark;

    /// <summary>Wires the shared height and hover styles for the shell's icon buttons.</summary>
    public static void Apply(Avalonia.Styling.Styles styles)
    {
        ArgumentNullException.ThrowIfNull(styles);

        // A dynamic resource makes the grid's height track the resource, including later changes
        // to it.
        styles.Add(new Style(x => x.OfType<Grid>().Class(ChromeHeightClass))
        {
            Setters = { new Setter(Layoutable.HeightProperty, new DynamicResourceExtension(ChromeHeightKey)) }
        });

        // Both classes get the same styles. The only difference is the pressed foreground chosen
        // below.
        foreach (var kind in new[] { ToolbarClass, CaptionClass })
        {
            // Base look set on the button itself: no border or padding, so the icon fills the
            // fixed button sizes.
            styles.Add(new Style(x => x.OfType<Button>().Class(kind))
            {
                Setters =
                {
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6.0)),
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness()),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness()),
                    new Setter(TemplatedControl.ForegroundProperty, Medium)
                }
            });
            // Caption buttons darken to `VeryDark` when pressed, and toolbar buttons use `Main`.
            var pressedBrush = kind == CaptionClass ? VeryDark : Main;
            // The base style is added before the state styles. In the same collection a later
            // matching style wins, so hover, pressed and disabled override it.
            AddButtonStyle(styles, kind, null, Brushes.Transparent, Medium);
            AddButtonStyle(styles, kind, ":pointerover", HoverBackground, Main);
            AddButtonStyle(styles, kind, ":pressed", PressedBackground, pressedBrush);
            // Disabled is the only state that also sets a border brush.
            AddButtonStyle(styles, kind, ":disabled", Brushes.Transparent, Light, 6.0, Disabled);
            // No transform when pressed: the buttons don't jitter.
            styles.Add(new Style(x => x.OfType<Button>().Class(kind).Class(":pressed"))
            {
                Setters = { new Setter(Visual.RenderTransformProperty, null) }
            });
        }

        // Also stops press movement on any button named `PART_MenuButton`, which belongs to
        // neither class.
        styles.Add(new Style(x => x.OfType<Button>().Name("PART_MenuButton").Class(":pressed"))
        {
            Setters = { new Setter(Visual.RenderTransformProperty, null) }
        });

        // Matches every menu flyout presenter within these styles' scope, not just the shell's own
        // menus.
        styles.Add(new Style(x => x.OfType<MenuFlyoutPresenter>())
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, White),
                new Setter(TemplatedControl.BorderBrushProperty, TintedDark),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1.0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4.0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6.0))
            }
        });
    }

    /// <summary>Sizes the tab menu button and its hover/pressed brushes.</summary>
    public static void ApplyTabMenuButton(IResourceDictionary resources)
    {
        // Throws on a null dictionary. Each key is overwritten on every call.
        ArgumentNullException.ThrowIfNull(resources);
        resources["TabMenuButtonWidth"] = PopOutButtonWidth;
        resources["TabMenuButtonHeight"] = PopOutButtonHeight;
        resources["TabMenuButtonMargin"] = TabMenuButtonMargin;
        resources["TabMenuButtonCornerRadius"] = new CornerRadius(6.0);
        resources["TabMenuButtonBrush"] = Medium;
        // Hover and pressed use the same brush.
        resources["TabMenuButtonHoverBrush"] = TintedDark;
        resources["TabMenuButtonPressedBrush"] = TintedDark;
    }

    /// <summary>
    /// Adds a presenter style for one class and state. A null state matches the button in any
    /// state. For example, `toolbar` with `:pressed` gives the selector Button.toolbar:pressed
    /// /template/ ContentPresenter.
    /// </summary>
    private static void AddButtonStyle(Avalonia.Styling.Styles styles, string kind, string? state, IBrush background,
        IBrush foreground, double cornerRadius = 6.0, IBrush? borderBrush = null)
    {
        var style = state is null
            ? new Style(x => x.OfType<Button>().Class(kind).Template().OfType<ContentPresenter>())
            : new Style(x => x.OfType<Button>().Class(kind).Class(state).Template().OfType<ContentPresenter>());

        style.Setters.Add(new Setter(ContentPresenter.BackgroundProperty, background));
        style.Setters.Add(new Setter(TextElement.ForegroundProperty, foreground));
        style.Setters.Add(new Setter(ContentPresenter.CornerRadiusProperty, new CornerRadius(cornerRadius)));
        // Set only when a border brush is passed. Otherwise the presenter keeps its inherited
        // border brush.
        if (borderBrush is not null)
            style.Setters.Add(new Setter(ContentPresenter.BorderBrushProperty, borderBrush));

        styles.Add(style);
        // For a state, the button itself also takes the foreground and border brush.
        if (state is null)
            return;
        var button = new Style(x =>
            x.OfType<Button>().Class(kind).Class(state));
        button.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, foreground));
        if (borderBrush is not null)
            button.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, borderBrush));

        styles.Add(button);
    }

    /// <summary>
    /// Fully qualified because this method's name hides the `Color` type.
    /// </summary>
    private static SolidColorBrush Color(byte red, byte green, byte blue) =>
        new SolidColorBrush(Avalonia.Media.Color.FromRgb(red, green, blue));
}
