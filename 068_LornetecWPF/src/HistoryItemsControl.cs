/*
 * Lets a GroupStyle be supplied through a single dependency property, which can be set from a
 * binding or style, instead of through the ItemsControl's GroupStyle collection.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.WPF;

public class HistoryItemsControl : ItemsControl
{
    public static readonly DependencyProperty ExposedGroupStyleProperty = DependencyProperty.Register(
        nameof(ExposedGroupStyle),
        typeof(GroupStyle),
        typeof(HistoryItemsControl),
        new PropertyMetadata(null, SetGroupStyle));

    private static void SetGroupStyle(DependencyObject c, DependencyPropertyChangedEventArgs d)
    {
        var control = (HistoryItemsControl)c;
        if (d.NewValue == null)
        {
            return;
        }

        // Only the first non-null value is added. Later values do not replace a group style that
        // is already present.
        if (control.GroupStyle.Count == 0)
        {
            control.GroupStyle.Add((GroupStyle)d.NewValue);
        }
    }

    public GroupStyle ExposedGroupStyle
    {
        get => (GroupStyle)GetValue(ExposedGroupStyleProperty);
        set => SetValue(ExposedGroupStyleProperty, value);
    }
}
