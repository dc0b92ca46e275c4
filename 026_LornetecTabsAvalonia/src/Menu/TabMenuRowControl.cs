/*
 * Builds one fixed-height menu row as a four-column grid: an accent bar, an icon area, a title and
 * subtitle stack, and an action button. Open-section rows get a close button styled by the
 * "TabCloseButtonTheme" resource, shown only while the row is highlighted. Recently-closed rows
 * instead always show a dimmed restore glyph. Look is driven by style classes ("row", "current",
 * "closed", "highlighted", "iconfallback") and resource bindings rather than fixed colours. The
 * three events let the owner react to the action button, to invocation and to selection requests
 * without the row knowing what those mean.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace Lornetec.Tabs.Avalonia.Menu;

/// <summary>
/// One interactive row.
/// </summary>
internal sealed class TabMenuRowControl : Border
{
    /// <summary>
    /// Width and height of the square action button; ActionRightMargin is also reused as the icon
    /// area's left margin, so both ends of the row get the same padding.
    /// </summary>
    internal const double ActionWidth = 26d;
    internal const double ActionRightMargin = 12d;
    /// <summary>
    /// Shown when the item info supplies neither an image nor a glyph.
    /// </summary>
    private const string FallbackGlyph = "▣";
    /// <summary>
    /// Path markup parsed by BuildRestoreGlyph; only stroke and thickness are set there, so it is
    /// drawn as an outline.
    /// </summary>
    private const string RestoreGlyphPath = "M 5 1.4 A 3.6 3.6 0 1 0 1.4 5 M 1.4 5 L 0.4 6 M 1.4 5 L 2.4 6";

    internal TabMenuRow Row { get; }
    internal int RowIndex { get; }
    internal bool IsCurrent { get; }
    /// <summary>
    /// Changed only through SetHighlighted, which also keeps the style class and action visibility
    /// in step.
    /// </summary>
    internal bool IsHighlighted { get; private set; }
    internal event Action<TabMenuRowControl>? ActionInvoked;
    internal event Action<TabMenuRowControl>? Invoked;
    internal event Action<TabMenuRowControl>? SelectRequested;

    private readonly Border _accent;
    private readonly Button _action;

    internal TabMenuRowControl(TabMenuRow row, int rowIndex, bool isCurrent)
    {
        Row = row;
        RowIndex = rowIndex;
        IsCurrent = isCurrent;
        // The style classes set here are fixed for the row's lifetime; only "highlighted" changes
        // later.
        Classes.Add("row");
        if (isCurrent)
            Classes.Add("current");
        if (row.Section == TabMenuSection.RecentlyClosed)
            Classes.Add("closed");
        // The row's automation name is the title, while the button gets its own action name below.
        AutomationProperties.SetName(this, row.Info.Title);
        Height = 56d;

        // Visible only on the current row; its width matches the fixed "4" first grid column.
        _accent = new Border
        {
            Width = 4d,
            IsVisible = isCurrent,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        _accent.Classes.Add("accent");

        var openRow = row.Section == TabMenuSection.Open;
        // Not focusable, so clicking it does not pull keyboard focus away; the restore variant is
        // drawn at 0.6 opacity and starts visible, the close variant starts hidden.
        _action = new Button
        {
            Width = ActionWidth,
            Height = ActionWidth,
            Margin = new Thickness(0d, 0d, ActionRightMargin, 0d),
            Padding = default,
            Background = Brushes.Transparent,
            BorderThickness = default,
            Focusable = false,
            Content = openRow ? null : BuildRestoreGlyph(),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            IsVisible = !openRow,
            Opacity = openRow ? 1d : 0.6
        };
        _action.Classes.Add("rowaction");
        // Bound through a resource observable so the theme follows resource changes instead of
        // being read once.
        if (openRow)
        {
            _action.Bind(
                ThemeProperty,
                _action.GetResourceObservable("TabCloseButtonTheme"));
        }
        AutomationProperties.SetName(_action, openRow ? "Close Tab" : "Restore Tab");
        _action.Click += (_, e) =>
        {
            // Marking the click handled keeps it from routing further up to the row's ancestors,
            // so an action click does not also count as a row click.
            e.Handled = true;
            ActionInvoked?.Invoke(this);
        };

        var icon = BuildIcon(row.Info);
        var text = BuildText(row);
        // Columns are "4,Auto,*,Auto": only the text column takes leftover space, which is what
        // lets the title and subtitle trim with an ellipsis.
        Grid.SetColumn(_accent, 0);
        Grid.SetColumn(icon, 1);
        Grid.SetColumn(text, 2);
        Grid.SetColumn(_action, 3);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("4,Auto,*,Auto")
        };
        grid.Children.Add(_accent);
        grid.Children.Add(icon);
        grid.Children.Add(text);
        grid.Children.Add(_action);
        Child = grid;
    }

    /// <summary>
    /// Closed rows keep their restore button visible whatever the highlight; only open rows toggle
    /// the close button with it.
    /// </summary>
    internal void SetHighlighted(bool highlighted)
    {
        IsHighlighted = highlighted;
        Classes.Set("highlighted", highlighted);
        if (Row.Section == TabMenuSection.Open)
            _action.IsVisible = highlighted;
    }

    internal void Invoke() => Invoked?.Invoke(this);

    internal void RequestSelect() => SelectRequested?.Invoke(this);

    /// <summary>
    /// Keyboard focus stays in the filter box; an automation client may still
    /// invoke or select a row deliberately.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() =>
        new TabMenuRowAutomationPeer(this);

    /// <summary>
    /// Stroke brush and thickness come from the "TabCloseGlyphBrush" and
    /// "TabMenuGlyphStrokeThickness" resources, so the glyph matches the close button's styling.
    /// </summary>
    private static Control BuildRestoreGlyph()
    {
        var glyph = new Path
        {
            Data = StreamGeometry.Parse(RestoreGlyphPath),
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        glyph.Bind(
            Shape.StrokeProperty,
            glyph.GetResourceObservable("TabCloseGlyphBrush"));
        glyph.Bind(
            Shape.StrokeThicknessProperty,
            glyph.GetResourceObservable("TabMenuGlyphStrokeThickness"));
        return glyph;
    }

    /// <summary>
    /// Layers a 36×36 rounded swatch at 0.18 opacity under the glyph or image. A supplied IconBrush
    /// tints the swatch and, for a text glyph, the glyph too. Only when there is neither a brush
    /// nor an image do both get the "iconfallback" class; an image without a brush gets no
    /// background class.
    /// </summary>
    private static Control BuildIcon(TabMenuItemInfo info)
    {
        const double size = 36d;
        var swatch = new Border
        {
            Width = size,
            Height = size,
            CornerRadius = new CornerRadius(8d),
            Opacity = 0.18
        };
        // An image, when present, takes precedence over any glyph text.
        Control glyph = info.IconImage is { } iconImage
            ? BuildIconImage(iconImage)
            : BuildIconGlyph(info);
        if (info.IconBrush is { } brush)
        {
            swatch.Background = brush;
            if (glyph is TextBlock textGlyph)
                textGlyph.Foreground = brush;
        }
        else if (info.IconImage is null)
        {
            swatch.Classes.Add("iconfallback");
            glyph.Classes.Add("iconfallback");
        }

        var iconArea = new Panel
        {
            Name = "IconArea",
            Width = size,
            Height = size,
            Margin = new Thickness(ActionRightMargin, 0d, 10d, 0d),
            VerticalAlignment = VerticalAlignment.Center
        };
        iconArea.Children.Add(swatch);
        iconArea.Children.Add(glyph);
        return iconArea;
    }

    private static Control BuildIconGlyph(TabMenuItemInfo info) =>
        new TextBlock
        {
            Text = info.IconGlyph ?? FallbackGlyph,
            FontSize = 16d,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

    private static Control BuildIconImage(IImage image) =>
        new Image
        {
            Source = image,
            Width = 20d,
            Height = 20d,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };

    /// <summary>
    /// Title and subtitle stacked vertically, both trimmed by character ellipsis; the right margin
    /// keeps text clear of the action button.
    /// </summary>
    private static Control BuildText(TabMenuRow row)
    {
        var title = new TextBlock
        {
            Text = row.Info.Title,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Classes.Add("title");
        var subtitle = new TextBlock
        {
            Text = Subtitle(row),
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0d, 2d, 0d, 0d)
        };
        subtitle.Classes.Add("subtitle");

        var panel = new StackPanel
        {
            Margin = new Thickness(0d, 0d, 8d, 0d),
            VerticalAlignment = VerticalAlignment.Center
        };
        panel.Children.Add(title);
        panel.Children.Add(subtitle);
        return panel;
    }

    /// <summary>
    /// Joins kind and time with " · ", dropping whichever is empty: kind "Editor" and time "2 min"
    /// give "Editor · 2 min", an empty kind gives just the time, and both empty give an empty
    /// string.
    /// </summary>
    private static string Subtitle(TabMenuRow row)
    {
        var kind = row.Info.Kind;
        var time = row.TimeText;
        if (string.IsNullOrEmpty(kind))
            return time;
        return string.IsNullOrEmpty(time) ? kind : $"{kind} · {time}";
    }
}
