/*
 * Lets a XAML element carry a list of value-copying entries through an attached property. Each
 * entry copies whatever is assigned to From into To whenever From changes. Data flows only from
 * From to To, so writing To directly never alters From. The entries are Freezables kept in a
 * FreezableCollection, so the collection and its entries follow Freezable copy and freeze rules.
 */
using System.Windows;

namespace Lornetec.WPF.Bindings;

public class OneWayBindings
{
    /// <summary>
    /// Returns null when the property was never set, or when the stored value is not a
    /// OneWayBindingCollection, because of the as cast.
    /// </summary>
    public static OneWayBindingCollection? GetBindings(DependencyObject o)
    {
        return o.GetValue(BindingsProperty) as OneWayBindingCollection;
    }

    public static void SetBindings(DependencyObject o, OneWayBindingCollection? value)
    {
        o.SetValue(BindingsProperty, value);
    }

    /// <summary>
    /// Attached property that holds the collection. It defaults to null, so no entries exist until
    /// one is assigned.
    /// </summary>
    public static readonly DependencyProperty BindingsProperty =
        DependencyProperty.RegisterAttached(
            "Bindings",
            typeof(OneWayBindingCollection),
            typeof(OneWayBindings),
            new UIPropertyMetadata(null)
        );
}

public class OneWayBindingCollection : FreezableCollection<OneWayBinding>
{
}

public class OneWayBinding : Freezable
{
    public static readonly DependencyProperty FromProperty =
        DependencyProperty.Register(
            "From",
            typeof(object),
            typeof(OneWayBinding),
            new FrameworkPropertyMetadata(null, FromPropertyChangedCallback)
        );

    public object? From
    {
        get => GetValue(FromProperty);
        set => SetValue(FromProperty, value);
    }

    /// <summary>
    /// Runs only when From actually changes value. Assigning the same value again leaves a directly
    /// written To untouched until From differs.
    /// </summary>
    private static void FromPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((OneWayBinding) d).FromValueChanged(e);
    }

    private void FromValueChanged(DependencyPropertyChangedEventArgs e)
    {
        // Copies the new reference as is, without conversion, so To ends up holding the same
        // object that From holds.
        To = e.NewValue;
    }

    public static readonly DependencyProperty ToProperty =
        DependencyProperty.Register(
            "To",
            typeof(object),
            typeof(OneWayBinding),
            new FrameworkPropertyMetadata(null)
        );

    public object? To
    {
        get => GetValue(ToProperty);
        set => SetValue(ToProperty, value);
    }

    /// <summary>
    /// Freezable needs this factory to build the fresh instances it uses for clones and frozen
    /// copies.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new OneWayBinding();
    }
}
