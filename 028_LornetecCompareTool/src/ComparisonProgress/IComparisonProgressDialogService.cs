/*
 * Service that shows and closes comparison progress dialogs. Both show methods take the same
 * launch settings, input file context and descriptor, for one comparison or several, and return a
 * bool.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;

namespace Lornetec.CompareTool.ComparisonProgress
{
	public interface IComparisonProgressDialogService
	{
		void CloseDialog(ComparisonLaunchSettings launcherSettings);
		bool ShowSingleComparisonDialog(ComparisonLaunchSettings launcherSettings, ComparisonInputFileContext comparisonInputFileContext, CompareDescriptor compareDescriptor);
		bool ShowMultipleComparisonDialog(ComparisonLaunchSettings launcherSettings, ComparisonInputFileContext comparisonInputFileContext, CompareDescriptor compareDescriptor);
	}
}
