/*
 * Keeps a single settings window per service instance. Launch creates and shows it on first use,
 * or brings the open one to the foreground. The Closed handler clears the reference, so the next
 * Launch builds a fresh window and view model.
 */
using System;
using Lornetec.Utilities.NetFramework.Extensions;

namespace Lornetec.CompareTool.SettingsUi
{
    /// <inheritdoc cref="ISettingsWindowDialogService"/>
    public class SettingsWindowDialogService : ISettingsWindowDialogService
    {
        private readonly SettingsWindowViewModelFactory settingsWindowViewModelFactory;
        /// <summary>
        /// Null while no window is open.
        /// </summary>
        private SettingsWindow settingsWindow;


        public SettingsWindowDialogService(SettingsWindowViewModelFactory settingsWindowViewModelFactory)
        {
            this.settingsWindowViewModelFactory = settingsWindowViewModelFactory;
        }


        public void Launch()
        {
            if (settingsWindow is null)
            {
                settingsWindow = new SettingsWindow(settingsWindowViewModelFactory.Create());
                settingsWindow.Closed += SettingsWindowOnClosed;
                settingsWindow.Show();
            }
            else
            {
                settingsWindow.TryToBeForeground();
            }
        }

        public void LaunchWithSelectedTab(SettingsWindowViewModel.Tabs tab)
        {
            Launch();
            // Runs after Launch, so the tab is selected whether the window was just created or was
            // already open.
            settingsWindow?.SelectTab(tab);
        }

        private void SettingsWindowOnClosed(object sender, EventArgs e)
        {
            settingsWindow.Closed -= SettingsWindowOnClosed;
            settingsWindow = null;
        }
    }
}
