/*
 * Extends Button with a bindable IsLoading dependency property, defaulting to false, that styles,
 * triggers and bindings can read or set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.CustomControls;

public class CustomButton : Button
{
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register(nameof(IsLoading), typeof(bool), typeof(CustomButton), new PropertyMetadata(false));

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
}
