/*
 * Three checks on data carried in the assembly. HelpArticleProvider.Current must give an absolute
 * https address for each HelpArticleKey listed. The clipboard text from WordHtmlClipboardWriter
 * must have header offsets that land on the right bytes. The support email template must still
 * contain its username placeholder.
 */
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.CompareTool;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.HtmlClipboard;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The data the desktop ships inside its assembly, read by the code that reads it on a job's path.
/// </summary>
public class ShippedResourcesTests
{
    /// <summary>The keys compiled code looks up (the system check, the purchase and trial steps, the dialogs, the knowledge base).</summary>
    private static readonly HelpArticleKey[] KeysTheCodeReads =
    [
        HelpArticleKey.HelpPage, HelpArticleKey.Launcher, HelpArticleKey.RedlineSetting, HelpArticleKey.RedlineHome,
        HelpArticleKey.IntegrationSettings, HelpArticleKey.StreamlinePanelSaveOption, HelpArticleKey.StreamlinePanelPrintOption,
        HelpArticleKey.StreamlinePanelSaveImanageOption, HelpArticleKey.RedlinePermissionsForPdfToWordConversion,
        HelpArticleKey.LicenseBuyUrl, HelpArticleKey.ProLicenseBuyUrl, HelpArticleKey.StandardLicenseBuyUrl,
        HelpArticleKey.StandardLicenseTrialUrl, HelpArticleKey.PrivacyPolicy, HelpArticleKey.ClassicOutlookNotDetected,
        HelpArticleKey.ContextMenuInstallationIssue, HelpArticleKey.WordSettingOverride, HelpArticleKey.Office16NotFoundIssue,
        HelpArticleKey.SbsCompareIssue, HelpArticleKey.WordComAddInInstallationIssue,
        HelpArticleKey.StreamlinePanelSaveNetDocumentsOption, HelpArticleKey.QuickCompareSettings, HelpArticleKey.ComparisonTypeInfo,
        HelpArticleKey.EmailingComparisonOutputs, HelpArticleKey.StreamlinePanelRedlineOpenOutput,
        HelpArticleKey.StreamlinePanelCopyToClipboardOption, HelpArticleKey.StreamlinePanelSaveWorldoxOption,
        HelpArticleKey.StreamlinePanelSaveSharePointOption, HelpArticleKey.StreamlinePanelSaveRenvobexOption,
        HelpArticleKey.RedlineInOutlookArticle, HelpArticleKey.LornetecOutlookAddInArticle, HelpArticleKey.LornetecAcademy,
        HelpArticleKey.Win11ContextMenu,
    ];

    [Fact]
    public void Help_pages_give_a_web_address_for_each_key_the_code_reads()
    {
        var pages = HelpArticleProvider.Current;
        // A key fails if it is missing, if its value does not parse as an absolute URI, or if its
        // scheme is not https. Collecting the failures lets one assertion list every bad key at
        // once.
        var missing = KeysTheCodeReads.Where(key => !(pages.TryGetValue(key, out var address)
            && Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps));
        Assert.Empty(missing);
    }

    [Fact]
    public void Clipboard_header_offsets_point_at_the_html_and_the_fragment()
    {
        // The euro sign takes three bytes in UTF-8, so offsets counted in characters would land
        // short of the real positions. The checks slice the byte array, not the string.
        const string body = "<p>Payment is due in 14 days: 5 €</p>";
        var clip = Encoding.UTF8.GetBytes(WordHtmlClipboardWriter.BuildClipboardHtml("<style>p{}</style>", body));
        var text = Encoding.UTF8.GetString(clip);
        // Each header line must read "Name:" followed by exactly ten digits, with an optional
        // trailing \r. Multiline makes ^ and $ match each line on its own.
        int Offset(string name) => int.Parse(Regex.Match(text, $"^{name}:(\\d{{10}})\r?$", RegexOptions.Multiline).Groups[1].Value);

        // StartHTML is a byte offset, and the five bytes there must spell "<html".
        Assert.Equal("<html", Encoding.UTF8.GetString(clip, Offset("StartHTML"), 5));
        // The bytes between StartFragment and EndFragment must be exactly the body passed in, with
        // no style or wrapper markup.
        Assert.Equal(body, Encoding.UTF8.GetString(clip[Offset("StartFragment")..Offset("EndFragment")]));
        // EndHTML equals the total byte length, so nothing follows the closing tag.
        Assert.Equal(clip.Length, Offset("EndHTML"));
        Assert.EndsWith("</html>", text);
    }

    [Fact]
    public void Support_email_template_holds_the_placeholder_the_logs_exporter_fills()
    {
        // The template must contain the literal "{{USERNAME}}" text.
        Assert.Contains("{{USERNAME}}", Resources.LornetecSupportEmailTemplate);
    }
}
