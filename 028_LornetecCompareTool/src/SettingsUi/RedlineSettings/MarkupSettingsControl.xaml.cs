/*
 * Code-behind that only loads the markup settings control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public partial class MarkupSettingsControl : UserControl
{
	public MarkupSettingsControl()
	{
		InitializeComponent();
	}
}
