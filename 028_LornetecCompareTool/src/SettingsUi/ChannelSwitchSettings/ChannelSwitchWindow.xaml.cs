/*
 * Code-behind for the channel switch dialog, whose only button click handler closes the window.
 */
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls;
using System.Windows;

namespace Lornetec.CompareTool.SettingsUi.ChannelSwitchSettings;

public partial class ChannelSwitchWindow : LornetecWindowBase, ICloseable
{
    public ChannelSwitchWindow()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
