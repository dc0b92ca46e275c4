/*
 * Code-behind for the direct export step view: it sets the injected view model as data context and
 * toggles the buttons popup open or shut on each track-changes click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornetec.CompareTool.CompareSelector.DirectExportDialog;

/// <summary>
/// Interaction logic for DirectExportStep.xaml
/// </summary>
public partial class DirectExportStep : UserControl
{
	public DirectExportStep(DirectExportStepViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}

	private void TrackChanges_OnClick(object sender, RoutedEventArgs e) => ButtonsPopup.IsOpen = !ButtonsPopup.IsOpen;
}
