using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.BackgroundWorker.Core;
using Lornetec.Licensing.Validation;
using Lornetec.Utilities.NetFramework.Windows;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// What the desktop makes of a message from the pipe or the command line, and the reply the pipe
/// server writes back for the HTTP listener to read.
/// </summary>
public class IpcMessageTests
{
    [Fact]
    public void Run_switch_with_one_path_is_a_single_file_to_run()
    {
        // The message splits on ';'. A run switch with exactly one path gives SingleFilePath with
        // Run set and the path as its value.
        var single = Assert.IsType<IpcMessage.SingleFilePath>(IpcMessageParser.Parse("-run;/docs/a.docx"));
        Assert.True(single.Run);
        Assert.Equal("/docs/a.docx", (string)single.Value);

        // A second path turns the same message into DelimitedArguments, which keeps all three
        // parts in order, including the switch.
        var list = Assert.IsType<IpcMessage.DelimitedArguments>(IpcMessageParser.Parse("-run;/docs/a.docx;/docs/b.docx"));
        Assert.Equal(["-run", "/docs/a.docx", "/docs/b.docx"], list.Values);
        // A bare path with no switch is still a single file, but Run stays false.
        Assert.False(Assert.IsType<IpcMessage.SingleFilePath>(IpcMessageParser.Parse("/docs/a.docx")).Run);
    }

    [Fact]
    public void Links_are_routed_by_host_and_unknown_hosts_are_ignored()
    {
        // The old and new values are percent-decoded ("%2F" becomes "/"), and background_mode=true
        // sets IsBackgroundJob.
        var pair = Assert.IsType<IpcMessage.ComparisonPair>(
            IpcMessageParser.Parse("lornetec://compare?old=%2Fdocs%2Fa.docx&new=%2Fdocs%2Fb.docx&background_mode=true&source=test"));
        Assert.Equal("/docs/a.docx", pair.OriginalResourceIdentifier);
        Assert.Equal("/docs/b.docx", pair.ModifiedResourceIdentifier);
        Assert.True(pair.IsBackgroundJob);

        // The text goes UTF-8, then base64, then percent-escaped, because base64 output can
        // contain '+', '/' and '=', which carry meaning in a query string. The euro sign checks
        // that decoding returns through UTF-8 to the same text.
        string Base64(string text) => Uri.EscapeDataString(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)));
        var email = Assert.IsType<IpcMessage.CompareEmail>(IpcMessageParser.Parse(
            $"lornetec://compareemail?oldBase64Content={Base64("Dear Ann, €5")}&oldSourceType=outlook&newBase64Content={Base64("Dear Anna, €6")}&newSourceType=outlook"));
        Assert.Equal("Dear Ann, €5", email.OldContent);
        Assert.Equal("Dear Anna, €6", email.NewContent);

        Assert.IsType<IpcMessage.Silent>(IpcMessageParser.Parse("lornetec://silent"));
        // An unknown host and a whitespace-only message both give Empty rather than throwing.
        Assert.IsType<IpcMessage.Empty>(IpcMessageParser.Parse("lornetec://nowhere?x=1"));
        Assert.IsType<IpcMessage.Empty>(IpcMessageParser.Parse("   "));
    }

    [Fact]
    public void Html_and_query_messages_carry_their_json_fields()
    {
        // For the html host the JSON body follows '?' directly instead of key=value pairs, and its
        // Redline field becomes the record's Redline.
        var annotate = Assert.IsType<IpcMessage.HtmlAnnotateRevisions>(
            IpcMessageParser.Parse("lornetec://html/annotate-revisions?{\"Redline\":\"<p>x</p>\"}"));
        Assert.Equal("<p>x</p>", annotate.Redline);

        // After the QUERY: prefix, the JSON "type" field picks the message record, and the
        // camel-case jobId fills JobId.
        var status = Assert.IsType<IpcMessage.GetJobStatusQuery>(IpcMessageParser.Parse("QUERY:{\"type\":\"GetJobStatusQuery\",\"jobId\":\"job-7\"}"));
        Assert.Equal("job-7", status.JobId);

        var export = Assert.IsType<IpcMessage.ExecuteJobMultiExportCommand>(IpcMessageParser.Parse(
            "QUERY:{\"type\":\"ExecuteJobMultiExportCommand\",\"jobId\":\"job-7\",\"optionIds\":[\"pdf\",\"docx\"],\"zipOutput\":true}"));
        Assert.Equal(["pdf", "docx"], export.OptionIds);
        Assert.True(export.ZipOutput);
        // configItemIds is absent from the JSON and still reads as an empty collection;
        // Assert.Empty would fail on null.
        Assert.Empty(export.ConfigItemIds);
    }

    [Fact]
    public async Task Background_compare_without_a_pro_licence_is_refused_with_an_error_reply()
    {
        // Features built from LicenseSnapshot.Missing report no pro licence; the two other
        // arguments are not needed for that answer.
        var features = LicensedFeatures.From(LicenseSnapshot.Missing, null!, null!);
        // The licence gate answers before any handler is reached, so none is given.
        using var router = new IpcMessageRouter(
            new NoDialogs(), () => features,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!, null!,
            null!, null!, null!, null!, null!, null!, null!, null!, null!, null!);

        // The link is the same background compare the parser fact reads, but here the router's
        // reply is checked.
        var response = await router.HandleMessage("lornetec://compare?old=%2Fdocs%2Fa.docx&new=%2Fdocs%2Fb.docx&background_mode=true");

        // The refusal comes back as a reply string with the "ERR:" prefix and the router's public
        // constant, not as an exception.
        Assert.Equal("ERR:" + IpcMessageRouter.ProLicenseRequired, response.Reply);
    }

    /// <summary>
    /// Every dialog call does nothing and AskYesNoQuestion answers false, so the router can run
    /// without showing any window.
    /// </summary>
    private sealed class NoDialogs : IDialogService
    {
        public void Info(string msg, Type parentType = null) { }
        public void Error(string msg, Type parentType = null) { }
        public void Error(string msg, string helpArtUrl) { }
        public void Warn(string msg, Type parentType = null) { }
        public void Warn(string msg, Action<bool?> onNotShowAgainFunction) { }
        public bool? AskYesNoQuestion(string msg, Type parentType = null, string okButtonText = null, string noButtonText = null, Action<bool?> onNotShowAgainFunction = null, string notShowAgainCustomMsg = null, string helpArtUrl = null) => false;
    }
}
