/*
 * Turns LicenseValidator state into display strings: the product name, a masked product key, and
 * the licensee with the days left or a perpetual note. It also exposes a buy command that opens
 * the purchase page. The buy button is shown only for unactivated or trial licenses.
 */
using System.Diagnostics;
using System.Text;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareTool.Licensing;
using Lornetec.Culture;
using Lornetec.WPF;

namespace Lornetec.CompareTool.SettingsUi.LicensingSettings;

public class LicensingSettingsViewModel : ObservableRecipient, IDisposable
{
    private readonly LicenseValidator licenseValidator;
    private readonly ICommand buyCommand;

    public LicensingSettingsViewModel(LicenseValidator licenseValidator)
    {
        this.licenseValidator = licenseValidator;
        // The command is built once, and its can-execute check always returns true.
        this.buyCommand = new SafeCommand(_ => BuyCommandWork(), _ => true);
    }

    public void Dispose()
    {
        GC.SuppressFinalize(this);
    }

    public ICommand BuyCommand => this.buyCommand;

    public bool IsBuyButtonVisible => !this.licenseValidator.Activated || this.licenseValidator.IsTrial;

    /// <summary>
    /// Only the exact product name "lornetec-legal" selects the legal product name; any other
    /// value, including null, shows the default name.
    /// </summary>
    public string Product => this.licenseValidator.ProductName == "lornetec-legal" ? Shared.LornetecLegal : Shared.Lornetec;

    /// <summary>
    /// For a key laid out as five dash-separated groups of five characters, index 24 starts the
    /// fifth group, so only that group is shown after the masked prefix. A null, empty or
    /// whitespace key shows the unknown text instead.
    /// </summary>
    public string ProductKey => string.IsNullOrWhiteSpace(this.licenseValidator.ProductKey)
        ? Lornetec.Culture.Settings.Licensing_ProductKey_Unknown
        : $"XXXXX-XXXXX-XXXXX-XXXXX-{this.licenseValidator.ProductKey.Substring(24, 5)}";

    public string LicensedTo
    {
        get
        {
            if (this.licenseValidator.ValidatedName == null)
            {
                return Lornetec.Culture.Settings.Licensing_LicensedTo_Unlicensed;
            }

            // The validated name is followed by a newline and then one line describing the license
            // term.
            var sb = new StringBuilder($"{this.licenseValidator.ValidatedName}\n");
            if (this.licenseValidator.LicenseRemaining.HasValue)
            {
                // Exactly one remaining day uses the singular word. For example, a trial with 1
                // day left formats the trial text with 1 and the singular word, while 0 or 5 days
                // use the plural.
                var timeWord = this.licenseValidator.LicenseRemaining.Value == 1
                    ? Lornetec.Culture.Settings.Time_Day_Singular
                    : Lornetec.Culture.Settings.Time_Day_Plural;
                if (this.licenseValidator.IsTrial)
                {
                    sb.Append(string.Format(Lornetec.Culture.Settings.Licensing_LicensedTo_Trial_Format,
                        this.licenseValidator.LicenseRemaining, timeWord));
                }
                else
                {
                    sb.Append(string.Format(Lornetec.Culture.Settings.Licensing_LicensedTo_Full_Format,
                        this.licenseValidator.LicenseRemaining, timeWord));
                }
            }
            else
            {
                // A null remaining value is shown with the perpetual text.
                sb.Append(Lornetec.Culture.Settings.Licensing_LicensedTo_Perpetual);
            }

            return sb.ToString();
        }
    }

    private void BuyCommandWork()
    {
        // Shell execute lets the system's default handler open the purchase page.
        Process.Start(new ProcessStartInfo { FileName = "https://vendor.example/desktop/buy", UseShellExecute = true });
    }
}
