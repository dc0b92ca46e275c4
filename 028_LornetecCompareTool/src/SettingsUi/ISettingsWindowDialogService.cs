/*
 * Opens the settings window, either as is or on a chosen tab.
 */
namespace Lornetec.CompareTool.SettingsUi
{
	public interface ISettingsWindowDialogService
	{
		void Launch();

		void LaunchWithSelectedTab(SettingsWindowViewModel.Tabs tab);
	}
}
