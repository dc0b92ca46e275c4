/// The conversion engine: an office, text, or mail file into one PDF in a work directory.
namespace Lornetec.Bind.Conversion;

using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Bind.Worker.Contracts;

public static partial class Converter
{
    /// Reports cover the whole request. Non-mail formats are one pipeline; mail spreads evenly over its parts.
    public static ConvertResult Run(string kind, string format, string input, string workDir, CancellationToken ct, Action<int, int>? progress = null)
    {
        // Progress is always pinned to 0 and to Total around the core, whatever the core itself
        // reports.
        var tracker = new ConvertProgress(progress);
        tracker.At(0);
        var result = ConvertCore(kind, format, input, workDir, tracker, ct);
        tracker.At(1);
        return result;
    }

    static ConvertResult ConvertCore(string kind, string format, string input, string workDir, ConvertProgress progress, CancellationToken ct)
    {
        Directory.CreateDirectory(workDir);
        // Every conversion writes the same file name, so a second run in the same work directory
        // overwrites it.
        var output = Path.Combine(workDir, "s1.pdf");

        switch (kind)
        {
            case "convert.pdf" when format == "pdf":
                // A PDF is passed through as it is; one that can't be has no output to show.
                return PdfFiles.PassThrough(input, output)
                    ? new ConvertResult(output, null, ["permissionsRemoved"])
                    : new ConvertResult(null, null, []);
            case "convert.text" when ConvertOptions.TextFormats.Contains(format):
                TextPdf.FileToPdf(input, output, workDir, ct, progress);
                return new ConvertResult(output, null, []);
            case "convert.office":
                if (format is "msg" or "eml")
                    return ConvertMail(EmailReader.Read(format, input, workDir), output, workDir, progress, ct);
                if (OfficePdf.Handles(format))
                    return new ConvertResult(output, null, OfficePdf.ToPdf(format, input, output, ct, progress));
                // The break falls through to the throw below.
                break;
        }
        // The request's kind is the route: a format that doesn't belong to it fails the request.
        throw new ConvertException("unsupported", $"{kind} can't convert .{format}");
    }

    /// The note a message gets when its HTML or RTF body couldn't be converted and fell back to text.
    public const string HtmlBodyFailed = "htmlBodyFailed";

    /// The email's header fields, for both the plain-text and the HTML header.
    static List<(string, string)> HeaderFields(Email mail)
    {
        var fields = new List<(string, string)>();
        if (mail.From is { } from) fields.Add(("From", from));
        // The invariant culture keeps month names and layout the same whatever the server's
        // culture.
        if (mail.Sent is { } sent) fields.Add(("Sent", sent.ToUniversalTime().ToString("d MMMM yyyy HH:mm 'UTC'", System.Globalization.CultureInfo.InvariantCulture)));
        if (mail.To is { } to) fields.Add(("To", to));
        if (mail.Cc is { } cc) fields.Add(("Cc", cc));
        fields.Add(("Subject", mail.Subject));
        // Every attachment is listed, including those that will only get a placeholder.
        if (mail.Attachments.Count > 0) fields.Add(("Attachments", string.Join("; ", mail.Attachments.Select(a => a.Name))));
        return fields;
    }

    /// One message's own content as one PDF, then each attachment converted by its own format and joined after
    /// it.
    static ConvertResult ConvertMail(Email mail, string output, string workDir, ConvertProgress progress, CancellationToken ct)
    {
        // The message is part-0, and each attachment takes the next number from the count of parts
        // so far.
        var convertedHere = Path.Combine(workDir, "part-0.pdf");
        var failures = new List<string>();
        WriteBody(mail, convertedHere, workDir, failures, ct);
        // With 3 attachments there are 5 equal shares: the message reports 200 of 1000, each
        // attachment adds 200, and Run's final report covers the join.
        var convertedParts = mail.Attachments.Count + 2.0; // the message, each attachment, and the join
        // The message part is done; from here the attachments carry the progress.
        progress.At(1.0 / convertedParts);
        var parts = new List<(string Kind, string Name, string Pdf, string? Failure)>
        {
            // The message part is named by its subject.
            ("message", mail.Subject, convertedHere, null),
        };
        foreach (var attachment in mail.Attachments)
        {
            ct.ThrowIfCancellationRequested();
            var single = Path.Combine(workDir, $"part-{parts.Count}.pdf");
            // A failure found during extraction skips conversion and goes straight to a
            // placeholder.
            string? failure = attachment.Failure;
            if (failure is null)
                try
                {
                    var (pdf, partFailures) = ConvertAttachment(attachment, single, workDir, ct);
                    // For a PDF attachment this is the extracted file itself, not part-N.pdf.
                    single = pdf;
                    failures.AddRange(partFailures.Select(w => $"attachment '{attachment.Name}': {w}"));
                }
                catch (ConvertException error)
                {
                    // This attachment's problem, not the email's: the placeholder names why.
                    failure = error.ErrorKey;
                }
                catch (Exception error) when (IsDocumentFault(error))
                {
                    failure = "corrupt";
                }
            // A failed conversion leaves single at part-N.pdf, so the placeholder takes that slot.
            if (failure is not null)
            {
                TextPdf.ToPdf(Placeholder(attachment.Name, failure), single, workDir, ct);
                failures.Add($"attachment '{attachment.Name}': {failure}");
            }
            parts.Add(("attachment", attachment.Name, single, failure));
            progress.At(parts.Count / convertedParts);
        }
        // Page counts come back in part order. Offsets are 1-based start pages, so counts of 2 and
        // 3 start at pages 1 and 3.
        var pageCounts = PdfFiles.Join(parts.Select(p => p.Pdf).ToList(), output);
        var pieces = new List<ConvertPart>(parts.Count);
        var offset = 1;
        for (var i = 0; i < parts.Count; i++)
        {
            pieces.Add(new ConvertPart(parts[i].Kind, parts[i].Name, offset, pageCounts[i], parts[i].Failure));
            offset += pageCounts[i];
        }
        // Cancellation, out-of-memory errors and environment faults from an attachment are not
        // caught above, so they fail the whole request.
        return new ConvertResult(output, new ConvertManifest(pieces), failures);
    }

    /// The error shapes that are this document's problem and not the worker's. Cancellation, running out of
    /// memory, and the environment-shaped faults are never that.
    static bool IsDocumentFault(Exception error) =>
        error is not (OperationCanceledException or OutOfMemoryException) && !ConvertException.IsEnvironmentFault(error);

    /// Converts one extracted attachment to PDF, returning the PDF's path (the attachment itself when it's already
    /// a PDF) and its part failures.
    static (string Output, IReadOnlyList<string> PartFailures) ConvertAttachment(EmailAttachment attachment, string output, string workDir, CancellationToken ct)
    {
        // The format comes only from the name's extension. A name without one gives an empty
        // format, which ends as "unsupported".
        var format = Path.GetExtension(attachment.Name).TrimStart('.').ToLowerInvariant();
        var source = attachment.Path;
        if (format == "pdf")
        {
            PdfFiles.PageCount(source); // checks that the PDF reads
            return (source, []);
        }
        if (ConvertOptions.TextFormats.Contains(format)) { TextPdf.FileToPdf(source, output, workDir, ct); return (output, []); }
        return OfficePdf.Handles(format)
            ? (output, OfficePdf.ToPdf(format, source, output, ct))
            : throw new ConvertException("unsupported", $"no converter for .{format}");
    }

    /// The message part of the email: the HTML body with the header rows above it when there is one, else the
    /// RTF body behind the header rows; the header fields and text body as plain text when neither exists or
    /// converts.
    static void WriteBody(Email mail, string output, string workDir, List<string> failures, CancellationToken ct)
    {
        // HTML is preferred over RTF when both exist.
        if (mail.HtmlBody is not null || mail.RtfBody is not null)
        {
            // An unreadable HTML or RTF body falls to text, not to the placeholder: losing the body's formatting is
            // better than losing the whole message.
            try
            {
                if (mail.HtmlBody is { } html) HtmlBodyPdf(mail, html, output, ct);
                else OfficePdf.RtfToPdf(mail.RtfBody!, HeaderHtml(mail), output, ct);
                return;
            }
            catch (Exception error) when (error is ConvertException || IsDocumentFault(error))
            {
                // Only the note is recorded. The text fallback below still writes the message
                // part.
                failures.Add(HtmlBodyFailed);
            }
        }
        var head = new StringBuilder();
        foreach (var (label, value) in HeaderFields(mail)) head.Append(label).Append(":\t").Append(value).Append('\n');
        // A missing text body leaves just the header fields.
        head.Append('\n').Append(mail.TextBody ?? "");
        TextPdf.ToPdf(head.ToString(), output, workDir, ct);
    }

    /// The HTML body with the header rows inserted after its opening body tag, or in front when it has none.
    static void HtmlBodyPdf(Email mail, string body, string output, CancellationToken ct)
    {
        var header = HeaderHtml(mail);
        // Only the first body tag is matched, case-insensitively and with any attributes.
        var match = BodyOpening().Match(body);
        OfficePdf.HtmlToPdf(match.Success ? body.Insert(match.Index + match.Length, header) : header + body, output, ct);
    }

    static string HeaderHtml(Email mail)
    {
        var rows = new StringBuilder("<table style=\"font-family:Calibri,sans-serif;font-size:11pt;border-collapse:collapse\">");
        foreach (var (label, value) in HeaderFields(mail))
            rows.Append("<tr><td style=\"padding-right:12pt;vertical-align:top\"><b>").Append(WebUtility.HtmlEncode(label))
                .Append("</b></td><td>").Append(WebUtility.HtmlEncode(value)).Append("</td></tr>");
        return rows.Append("</table><hr/>").ToString();
    }

    /// The text an attachment shows when it can't be converted: the name, and why.
    static string Placeholder(string name, string reason) => reason switch
    {
        "nestedEmail" =>
            $"Attachment not shown: {name}\n\nThis attachment is an email. Bind doesn't expand emails inside emails; add it separately to include it.",
        "embeddedObject" =>
            $"Attachment not shown: {name}\n\nThis attachment is an embedded object, which Bind can't show.",
        "linkedAttachment" =>
            $"Linked attachment not included: {name}\n\nThe email links to this file instead of containing it; add the file separately to include it.",
        "needsPassword" =>
            $"Attachment not shown: {name}\n\nThis attachment has an open password.",
        "corrupt" =>
            $"Attachment not shown: {name}\n\nThis attachment couldn't be read.",
        _ => $"Attachment not shown: {name}\n\nBind can't convert this type of file.",
    };

    [GeneratedRegex("<body[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex BodyOpening();
}
