/*
 * Single-method contract for checking and updating whether the application starts with Windows.
 */
namespace Lornetec.CompareTool.SettingsUi
{
	public interface IStartOnStartupService
	{
		void CheckAndUpdateStartUpWithWindows();
	}
}
