/*
 * Checks EmlEmailExporter in two ways. BuildMessage is called through reflection and its
 * MimeMessage draft is inspected directly. ComposeAsync is run end to end with inputs that make it
 * fail, and every failure comes back as the same generic summary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Lornetec.Platform.Email;
using Lornetec.Platform.Windows.Email;
using Lornetec.Utilities.NetStandard.Files;
using MimeKit;
using Xunit;

namespace Lornetec.Common.Tests;

public class EmlEmailExporterTests : IDisposable
{
    /// <summary>
    /// Only some tests write this file. The missing-attachment test relies on it not existing.
    /// </summary>
    private readonly string _attachment = Path.Combine(Path.GetTempPath(), "lornetec-eml-" + Guid.NewGuid().ToString("N") + ".pdf");

    public void Dispose() => File.Delete(_attachment);

    /// <summary>
    /// One attachment is listed under the name "Redline.pdf", whatever the temp file is called,
    /// along with a custom header that should reach the message.
    /// </summary>
    private EmailDraft Draft(string attachmentPath, params string[] recipients) => new(
        [new ExportTarget(new FilePath(attachmentPath), FileName.Parse("Redline.pdf"))],
        "Comparison result",
        "<p>Attached.</p>",
        recipients,
        new Dictionary<string, string> { ["X-Lornetec-Comparison"] = "abc" });

    // BuildMessage is internal; it is the part of the exporter that needs no mail client.
    private static MimeMessage Build(EmailDraft draft, List<FileStream> streams) =>
        (MimeMessage)typeof(EmlEmailExporter)
            .GetMethod("BuildMessage", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [draft, streams])!;

    [Fact]
    public void BuildMessage_MarksAnUnsentDraftWithRecipientsHeadersAndAttachments()
    {
        File.WriteAllBytes(_attachment, [1, 2, 3]);
        // BuildMessage adds each FileStream it opens to this list. The caller owns those streams
        // and closes them in the finally block.
        var streams = new List<FileStream>();

        try
        {
            using var message = Build(Draft(_attachment, "a@example.com", "B <b@example.com>"), streams);

            // "X-Unsent" set to "1" marks the .eml as an unsent draft.
            Assert.Equal("1", message.Headers["X-Unsent"]);
            Assert.Equal("abc", message.Headers["X-Lornetec-Comparison"]);
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, message.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Comparison result", message.Subject);
            Assert.Equal("<p>Attached.</p>", message.HtmlBody);
            Assert.Equal("Redline.pdf", Assert.Single(message.Attachments).ContentDisposition.FileName);
            // One attachment means exactly one open stream.
            Assert.Single(streams);
        }
        finally
        {
            streams.ForEach(stream => stream.Dispose());
        }
    }

    [Fact]
    public async Task ComposeAsync_AMissingAttachmentEndsInAFailureSummary()
    {
        // The attachment file was never written here, so opening it fails and the error is
        // reported as a summary instead of escaping.
        var summary = await new EmlEmailExporter().ComposeAsync(Draft(_attachment, "a@example.com"));

        Assert.False(summary.Success);
        Assert.Equal("Could not open an email draft.", summary.Error);
    }

    [Fact]
    public async Task ComposeAsync_AnUnparseableRecipientEndsInAFailureSummary()
    {
        File.WriteAllBytes(_attachment, [1]);

        // Here the attachment exists, so the failure can only come from the recipient text. It
        // still gives the same generic error.
        var summary = await new EmlEmailExporter().ComposeAsync(Draft(_attachment, "not an address"));

        Assert.False(summary.Success);
        Assert.Equal("Could not open an email draft.", summary.Error);
    }
}
