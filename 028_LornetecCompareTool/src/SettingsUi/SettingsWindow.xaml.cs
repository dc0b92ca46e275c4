/*
 * Code-behind for a settings user control that binds to an optionally supplied view model.
 */
using Lornetec.CompareTool.SettingsUi.WebSettings;
using Lornetec.WPF;

namespace Lornetec.CompareTool.SettingsUi;

using System.Windows.Controls;
using log4net;


/// <summary>
/// Interaction logic for SettingsWindow.xaml
/// </summary>
public partial class SettingsWindow : UserControl
{
    private readonly SettingsWindowViewModel _viewModel;

    public SettingsWindow()
    {
        InitializeComponent();
    }
    
    /// <summary>
    /// Chains to this() so the XAML loads before the data context is set; the parameterless form
    /// leaves ViewModel null.
    /// </summary>
    public SettingsWindow(SettingsWindowViewModel vm) : this()
    {
        DataContext = _viewModel = vm;
    }
    
    public SettingsWindowViewModel ViewModel => _viewModel;
}
