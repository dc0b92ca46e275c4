// Stand-in for Dragablz.TabablzControl (the Dragablz package is not served): a TabControl with header
// prefix/suffix content, whose header strip (PART_HeaderItemsControl) is a DragablzItemsControl.
using System.Windows;
using System.Windows.Controls;

namespace Dragablz;

public class TabablzControl : TabControl
{
    public static readonly DependencyProperty HeaderPrefixContentProperty = DependencyProperty.Register(
        nameof(HeaderPrefixContent), typeof(object), typeof(TabablzControl), new PropertyMetadata(default(object)));

    public static readonly DependencyProperty HeaderSuffixContentProperty = DependencyProperty.Register(
        nameof(HeaderSuffixContent), typeof(object), typeof(TabablzControl), new PropertyMetadata(default(object)));

    public object HeaderPrefixContent
    {
        get => GetValue(HeaderPrefixContentProperty);
        set => SetValue(HeaderPrefixContentProperty, value);
    }

    public object HeaderSuffixContent
    {
        get => GetValue(HeaderSuffixContentProperty);
        set => SetValue(HeaderSuffixContentProperty, value);
    }
}
