using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// The usage-statistics choice: whether the application sends anonymous usage statistics, with the
/// texts that explain what they are used for. The choice is the SendStatistics setting itself.
/// </summary>
public class UserStatisticsControlViewModel : ObservableObject
{
    public string IntroParagraph => Messages.Activation_UserStatistics_IntroParagraph;

    public string WeUseThisData => Messages.Activation_UserStatistics_WeUseThisData;

    public string InformDevelopment => Messages.Activation_UserStatistics_InformDevelopment;

    public string ImprovePerformance => Messages.Activation_UserStatistics_ImprovePerformance;

    public string FixBugs => Messages.Activation_UserStatistics_FixBugs;

    public string AboutParagraph => Messages.Activation_UserStatistics_About_Paragraph;

    public string ShareUsageDataLabel => Messages.Activation_UserStatistics_ShareUsageData;

    /// <summary>Whether usage statistics are sent; written straight to the setting.</summary>
    public bool ShareUsageData
    {
        get => SensitiveConfigurationRegistry.SendStatistics.Value;
        set
        {
            if (value == SensitiveConfigurationRegistry.SendStatistics.Value)
            {
                return;
            }

            SensitiveConfigurationRegistry.SendStatistics.Value = value;
            OnPropertyChanged();
        }
    }

    /// <summary>False when an administrator's policy fixes the setting.</summary>
    public bool IsShareUsageDataEditable => !SensitiveConfigurationRegistry.SendStatistics.IsReadOnly;
}
