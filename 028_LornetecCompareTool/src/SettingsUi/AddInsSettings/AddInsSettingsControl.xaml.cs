/*
 * Code-behind for the add-ins settings view. It only loads the layout defined in XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.AddInsSettings;

public partial class AddInsSettingsControl : UserControl
{
    public AddInsSettingsControl()
    {
        // ReSharper disable once VirtualMemberCallInConstructor
        InitializeComponent();
    }
}
