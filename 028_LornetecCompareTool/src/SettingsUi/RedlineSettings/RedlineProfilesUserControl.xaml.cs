/*
 * Code-behind that only loads the redline profiles control's XAML layout.
 */
using System.Windows.Controls;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings;

public partial class RedlineProfilesUserControl : UserControl
{
	public RedlineProfilesUserControl()
	{
		InitializeComponent();
	}
}
