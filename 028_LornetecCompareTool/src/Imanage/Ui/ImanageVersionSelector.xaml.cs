/*
 * Dialog window for choosing versions; both the Enter key and the submit button end it with
 * DialogResult true.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace Lornetec.CompareTool.Imanage.Ui;

public partial class ImanageVersionSelector : Window
{
    public ImanageVersionSelector()
    {
        InitializeComponent();
        // Enter raises the button's Click event instead of closing directly, so both paths run the
        // same handler.
        InputBindings.Add(new KeyBinding { Command = new RelayCommand(InvokeSubmitButton), Key = Key.Enter });

        // return OK when clicking button
        SubmitButton.Click += (_, _) =>
        {
            DialogResult = true;
            Close();
        };
    }

    private void InvokeSubmitButton() => SubmitButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
}
