/*
 * Sets a TextBlock's tooltip to its full text, but only while trimming actually cuts that text
 * off. Turning Enabled on binds a private attached property to the block's own Text and subscribes
 * to SizeChanged, so both text edits and resizes run the same check in Set(TextBlock). Turning
 * Enabled off removes the binding and the handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lornetec.ExceptionHandling;

namespace Lornetec.WPF;

/// <summary>
///     An attached behavior that can be used on a control that's automatically
///     truncated to set the tooltip to be the displayed text.
/// </summary>
public static class AutoToolTip
{
    /// <summary>
    /// The callback runs only when the value really changes, so setting true twice does not
    /// subscribe the handler twice.
    /// </summary>
    public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
        "Enabled",
        typeof(bool),
        typeof(AutoToolTip),
        new PropertyMetadata(false, OnEnabledChanged));

    // This property just flows the textblock's current text to our caller.
    private static readonly DependencyProperty TextBlockCurrentTextProperty =
        DependencyProperty.RegisterAttached(
            "TextBlockCurrentText",
            typeof(string),
            typeof(AutoToolTip),
            new PropertyMetadata(OnTextBlockCurrentTextChanged));

    public static void SetEnabled(DependencyObject d, bool value)
    {
        d.SetValue(EnabledProperty, value);
    }

    public static bool GetEnabled(DependencyObject d)
    {
        return (bool)d.GetValue(EnabledProperty);
    }

    private static void OnEnabledChanged(DependencyObject c, DependencyPropertyChangedEventArgs d)
    {
        var enabled = (bool?)d.NewValue == true;

        // On any element other than a TextBlock, the property is stored but does nothing.
        if (c is TextBlock textBlock)
        {
            Set(textBlock, enabled);
        }
    }

    private static void Set(TextBlock c, bool d)
    {
        try
        {
            if (d)
            {
                // This OneWay self-binding makes every change to Text reach
                // OnTextBlockCurrentTextChanged, which refreshes the tooltip.
                c.SetBinding(
                    TextBlockCurrentTextProperty,
                    new Binding()
                    {
                        Path = new PropertyPath(TextBlock.TextProperty),
                        RelativeSource = RelativeSource.Self,
                        Mode = BindingMode.OneWay,
                    }
                );

                c.SizeChanged += SizeChanged;

                // Runs the check once right away, because neither a text change nor a size change
                // may follow.
                Set(c);
            }
            else
            {
                // ClearValue drops the binding, so later text edits stop triggering checks.
                c.ClearValue(TextBlockCurrentTextProperty);
                c.SizeChanged -= SizeChanged;
            }
        }
        catch (Exception ex)
        {
            // Failures go to the shared exception handler instead of escaping into WPF.
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.ErrorUnhandled);
        }
    }

    private static void OnTextBlockCurrentTextChanged(DependencyObject c, DependencyPropertyChangedEventArgs d)
    {
        try
        {
            if (c is TextBlock textBlock)
            {
                Set(textBlock);
            }
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.ErrorUnhandled);
        }
    }

    private static void SizeChanged(object c, SizeChangedEventArgs d)
    {
        try
        {
            if (c is TextBlock textBlock)
            {
                Set(textBlock);
            }
        }
        catch (Exception ex)
        {
            ExceptionsPubSub.Instance.RequestHandling(ex, LogLevel.ErrorUnhandled);
        }
    }

    private static void Set(TextBlock control)
    {
        // Without trimming the text is never cut, so the tooltip is left as it is.
        if (control.TextTrimming == TextTrimming.None)
        {
            // We don't need to do anything if the text trimming is off.
            return;
        }

        control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // Measuring with unlimited space gives the untrimmed desired width, margins included, so
        // the margins are added to ActualWidth to compare like with like. For example, ActualWidth
        // 100 with margins 5 and 5 gives 110; a desired width of 150 makes 110 < 149.99999 true,
        // so the tooltip is set, while a desired width of 110 gives false and clears it.
        var needToolTip = ((control.ActualWidth + control.Margin.Left) + control.Margin.Right) <
                          control.DesiredSize.Width - 0.00001;

        control.ToolTip = needToolTip ? control.Text : null;
    }
}
