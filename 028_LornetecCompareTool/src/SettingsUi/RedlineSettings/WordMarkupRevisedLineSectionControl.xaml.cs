/*
 * Code-behind for a WPF user control whose constructor only loads the markup defined in its XAML.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

/// <summary>
///     Interaction logic for WordMarkupRevisedLineSectionControl.xaml
/// </summary>
public partial class WordMarkupRevisedLineSectionControl : UserControl
{
    public WordMarkupRevisedLineSectionControl()
    {
        InitializeComponent();
    }
}
