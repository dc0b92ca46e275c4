/*
 * Shows a warning that changed pages carry no style, through the injected dialog service, unless a
 * persisted feature setting suppresses it. The setting is turned on only when the dialog's result
 * callback reports a true value, so declining keeps the warning appearing on later calls.
 */
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    public class ChangedPagesInfoDialog
    {
        private readonly IDialogService dialogService;

        public ChangedPagesInfoDialog(IDialogService dialogService)
        {
            this.dialogService = dialogService;
        }

        public void ShowIfNeeded()
        {
            if (!FeatureConfigurationRegistry.NotShowChangedPagesStyleWarningOpenDialogAgainSetting.Value)
            {
                dialogService.Warn(Messages.Warn_ChangedPages_NoStyle, result =>
                    {
                        // A null or false result leaves the setting unchanged, so the next
                        // ShowIfNeeded call warns again.
                        if (result != null && result.Value)
                        {
                            FeatureConfigurationRegistry.NotShowChangedPagesStyleWarningOpenDialogAgainSetting.Value
                                = true;
                        }
                    }
                );
            }
        }
    }
}
