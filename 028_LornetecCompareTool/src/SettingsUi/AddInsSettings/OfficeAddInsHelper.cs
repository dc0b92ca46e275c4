/*
 * Constant web addresses for the trial, purchase and add-in help pages. Because they are const,
 * callers compile the values in, so changing one needs those callers rebuilt.
 */
namespace Lornetec.CompareTool.SettingsUi.AddInsSettings;

public static class OfficeAddInsHelper
{
	public const string GetFreeTrialUrl = "https://vendor.example/desktop/free-trial";

	public const string BuyUrl = "https://vendor.example/desktop/buy";

	public const string WordAddInWebsite =
		"https://help.vendor.example/articles/using-the-office-add-in";

	public const string OutlookAddInWebsite =
		"https://help.vendor.example/articles/outlook-add-in";

	public const string RedlineInEmailWebsite =
		"https://help.vendor.example/articles/using-redline-in-email";
}
