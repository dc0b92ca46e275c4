/*
 * Defines an attached DialogResult property that lets a bound view-model value close a window,
 * plus the tenant picker window, which takes its view model as its DataContext.
 */
using System.Windows;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.Imanage;

public static class DialogCloser
{
    public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached(
        "DialogResult",
        typeof(bool?),
        typeof(DialogCloser),
        new PropertyMetadata(default(bool?), DialogResultChanged));

    public static void SetDialogResult(Window target, bool? value) => target.SetValue(DialogResultProperty, value);

    public static bool? GetDialogResult(Window target) => (bool?)target.GetValue(DialogResultProperty);

    private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window) return;
        // Only true or false is passed on, and a null value leaves the window untouched. Setting
        // Window.DialogResult closes a window shown with ShowDialog.
        if (e.NewValue is bool result) window.DialogResult = result;
    }
}

public partial class ImanageTenantPickerWindow : LornetecWindowBase
{
    public ImanageTenantPickerViewModel ViewModel => (ImanageTenantPickerViewModel)DataContext;

    public ImanageTenantPickerWindow(ImanageTenantPickerViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
