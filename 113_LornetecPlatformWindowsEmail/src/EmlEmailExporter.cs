using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Platform.Email;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using MimeKit;

namespace Lornetec.Platform.Windows.Email;

/// <summary>
/// Writes a MIME RFC-822 file and opens it with the host application's registered handler
/// for <c>.eml</c>. Requires no Office APIs.
/// </summary>
public sealed class EmlEmailExporter : IEmailExporter
{
    static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <inheritdoc />
    public Task<EmailExportSummary> ComposeAsync(EmailDraft draft)
    {
        // Attachment streams stay open until the message has been written and opened,
        // then are disposed.
        var streams = new System.Collections.Generic.List<FileStream>(draft.Attachments.Count);
        try
        {
            // BuildMessage opens every attachment here; if one fails, the streams already opened
            // are in the list and are disposed in the finally block.
            using var message = BuildMessage(draft, streams);

            var tempFile = TempFileFactory.Default.FromFileName(DraftFileName(draft));
            message.WriteTo(tempFile.FilePath!, CancellationToken.None);

            log.Info($"Export .eml: attachments={draft.Attachments.Count}, path={tempFile.FilePath}");
            // UseShellExecute lets the shell pick the program registered for .eml; without it the
            // path would be run as an executable.
            Process.Start(new ProcessStartInfo(tempFile.FilePath!.ToString()) { UseShellExecute = true });
            return Task.FromResult(EmailExportSummary.Composed);
        }
        catch (Exception ex)
        {
            log.Error("Failed to open an email draft", ex);
            return Task.FromResult(EmailExportSummary.Failure("Could not open an email draft."));
        }
        finally
        {
            // Runs after WriteTo has copied the attachment contents into the file, so disposing
            // here cannot truncate the saved message.
            foreach (var stream in streams)
                stream.Dispose();
        }
    }

    /// <summary>The .eml file name for a draft, derived from its subject.</summary>
    internal static FileName DraftFileName(EmailDraft draft) =>
        $"{(string.IsNullOrWhiteSpace(draft.Subject) ? "draft" : draft.Subject)}.eml".ParseWindowsFriendly();

    /// <summary>
    /// Builds the MIME message for a draft. Each attachment is opened through the supplied
    /// streams collection, which the caller owns and must keep alive until the message has
    /// been serialised.
    /// </summary>
    internal static MimeMessage BuildMessage(EmailDraft draft, System.Collections.Generic.List<FileStream> streams)
    {
        var message = new MimeMessage
        {
            Subject = draft.Subject ?? "",
        };

        foreach (var recipient in draft.Recipients)
            message.To.Add(MailboxAddress.Parse(recipient));

        // Marks the message as an unsent draft.
        message.Headers.Add("X-Unsent", "1");
        foreach (var header in draft.Headers)
            message.Headers.Add(header.Key, header.Value);

        var builder = new BodyBuilder { HtmlBody = draft.HtmlBody ?? "" };
        foreach (ExportTarget attachment in draft.Attachments)
        {
            // The stream is added to the caller's list before anything else can throw, so a later
            // failure still leaves it to the caller's finally block to dispose.
            var stream = File.OpenRead(attachment.Source.ToString());
            streams.Add(stream);
            builder.Attachments.Add(attachment.ExportName.ToString(), stream);
        }

        message.Body = builder.ToMessageBody();
        return message;
    }
}
