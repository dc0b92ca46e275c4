/*
 * Exposes whether the terms and conditions were accepted by reading the stored configuration
 * setting.
 */
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool.TermsAndConditions;

internal class SettingsFacade : ISettingsFacade
{
    public bool WasTcAccepted => Configuration.Settings.WereTermsAndConditionsAccepted.Value;
}
