/*
 * Reads an email file into an Email record. A .msg file is read as an OLE2 compound file through
 * MAPI property streams; any other format is parsed as RFC822 MIME. Both paths pick an HTML and a
 * plain-text body and walk the attachments in order. An inline image that the HTML refers to by
 * cid: is folded into the HTML as a data: URL. Other attachment bytes are written to uniquely
 * named files in workDir, and nested, embedded, linked or unreadable attachments are flagged with
 * a Failure code instead. Parse errors come out as a ConvertException with code "corrupt".
 */
using System.Buffers.Binary;
using System.Text;
using Lornetec.Bind.Conversion;
using MimeKit;
using OpenMcdf;

namespace Lornetec.Bind.Conversion;

/// <summary>
/// Format-level readers for the email inputs. Parse RFC822 (MimeKit) and OLE2/CFB .msg files
/// (OpenMcdf) into the small <see cref="Email"/> record. Attachment bytes are extracted
/// to files under <c>workDir</c> so rendering can pass them on as paths.
/// </summary>
public static class EmailReader
{
    static EmailReader()
    {
        // MSG property streams carry their declared code page as a number (PidTagMessageCodepage);
        // .NET Core exposes Encoding.GetEncoding(int) only for the web-standard ones, so we
        // register the full legacy set (windows-*, shift_jis, koi8-r, …) here once.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public static Email Read(string format, string input, string workDir)
    {
        try
        {
            // Only the exact string "msg" selects the compound-file reader; every other format
            // value goes to the MIME reader.
            return format == "msg" ? ReadMsg(input, workDir) : ReadEml(input, workDir);
        }
        catch (Exception e) when (e is not OperationCanceledException and not OutOfMemoryException and not ConvertException && !ConvertException.IsEnvironmentFault(e))
        {
            // Library exceptions become "corrupt". Cancellation, out-of-memory, an existing
            // ConvertException and anything IsEnvironmentFault flags pass through unchanged.
            throw new ConvertException("corrupt", $"{e.GetType().Name}: {e.Message}", e);
        }
    }

    private static Email ReadEml(string path, string workDir)
    {
        var message = MimeMessage.Load(path);
        // First non-attachment text part of each kind in document order.
        var textParts = message.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment).ToList();
        TextPart? html = textParts.FirstOrDefault(p => p.IsHtml);
        TextPart? plain = textParts.FirstOrDefault(p => p.IsPlain);

        // The body starts as the chosen HTML text and is rewritten in place as cid: parts are
        // inlined, so the plain-text body is never modified.
        string? body = html?.Text;
        var attachments = new List<EmailAttachment>();
        foreach (var part in message.BodyParts)
        {
            // The two parts chosen as bodies are skipped so they are not also saved as
            // attachments. Any further text part is a MimePart, so it reaches the attachment case
            // below.
            if (ReferenceEquals(part, html) || ReferenceEquals(part, plain)) continue;
            // An attached message is listed by name only and flagged as a nested email.
            switch (part)
            {
                case MessagePart nested:
                    // The fallback name is the nested message's subject plus ".eml", or
                    // "message.eml" when there is no subject.
                    attachments.Add(new EmailAttachment(nested.ContentDisposition?.FileName ?? $"{nested.Message?.Subject ?? "message"}.eml", null, "nestedEmail"));
                    break;
                // A MimePart with no Content, and any part of another kind, matches no case and is
                // left out of the list.
                case MimePart mime when mime.Content is not null:
                    // Inline parts the body's own HTML references by cid: are embedded into the body as data: URLs.
                    if (body is not null && mime.ContentId is { } cid && body.Contains($"cid:{cid}", StringComparison.OrdinalIgnoreCase))
                    {
                        using var dataUrl = new MemoryStream();
                        mime.Content.DecodeTo(dataUrl);
                        // Every occurrence of the cid reference is replaced case-insensitively.
                        // The continue then keeps the part out of the attachment list and out of
                        // workDir.
                        body = InlineCid(body, cid, mime.ContentType.MimeType, dataUrl.ToArray());
                        continue;
                    }

                    var name = mime.FileName ?? mime.ContentType.Name
                        ?? $"attachment {attachments.Count + 1}{(MimeKit.MimeTypes.TryGetExtension(mime.ContentType.MimeType, out var ext) ? ext : "")}";
                    var dest = AttachmentPath(workDir, attachments.Count, name);
                    using (var s = File.Create(dest))
                        mime.Content.DecodeTo(s);
                    attachments.Add(new EmailAttachment(name, dest, IsEmbeddedMessage(name) ? "nestedEmail" : null));
                    break;
            }
        }

        // A message without a Date header reports DateTimeOffset.MinValue, which is mapped to a
        // null Sent. A Cc list that is empty or whitespace also becomes null.
        return new Email(
            Subject: message.Subject ?? "",
            From: message.From.ToString(),
            To: message.To.ToString(),
            Cc: NullIfBlank(message.Cc.ToString()),
            Sent: message.Date == DateTimeOffset.MinValue ? null : message.Date,
            TextBody: plain?.Text,
            HtmlBody: body,
            Attachments: attachments,
            RtfBody: null);
    }

    private static Email ReadMsg(string path, string workDir)
    {
        // The root storage stays open until the method returns, because every property and
        // attachment read below goes through it.
        using var root = RootStorage.OpenRead(path);
        // PidTagInternetCodepage, else PidTagMessageCodepage.
        var encoding = EncodingFor(Int32Property(root, 32, 0x3FDE) ?? Int32Property(root, 32, 0x3FFD));
        // PidTagBodyHtml is usually binary, sometimes a string property.
        var htmlBytes = BinaryProperty(root, 0x1013);
        // A binary HTML property is decoded with the code-page encoding. Otherwise StringProperty
        // prefers the UTF-16 stream and falls back to the 8-bit one.
        string? html = htmlBytes != null ? encoding.GetString(htmlBytes) : StringProperty(root, 0x1013, encoding);

        var attachments = new List<EmailAttachment>();
        // Attachment storages are numbered as eight-digit hex, so index 10 opens
        // "__attach_version1.0_#0000000A". The loop stops at the first missing index.
        for (int index = 0; root.TryOpenStorage($"__attach_version1.0_#{index:X8}", out var storage) && storage is not null; index++)
        {
            // PidTagAttachLongFilename, PidTagAttachFilename, PidTagDisplayName.
            var name = StringProperty(storage, 0x3707, encoding)
                ?? StringProperty(storage, 0x3704, encoding)
                ?? StringProperty(storage, 0x3001, encoding)
                ?? $"attachment {index + 1}";
            // PidTagAttachMethod.
            long? method = Int32Property(storage, 8, 0x3705);
            // The method tag is read with the 8-byte attachment header. When no method is
            // recorded, an object-typed (000D) data stream is treated as a nested message.
            if (method == 5 || method is null && storage.ContainsEntry("__substg1.0_3701000D"))
            {
                // The name gets ".msg" appended unless it already ends in .msg or .eml, so
                // downstream checks see an email extension.
                attachments.Add(new EmailAttachment(IsEmbeddedMessage(name) ? name : name + ".msg", null, "nestedEmail"));
            }
            else if (method == 6)
            {
                attachments.Add(new EmailAttachment(name, null, "embeddedObject"));
            }
            else if (method is 2 or 3 or 4 or 7)
            {
                attachments.Add(new EmailAttachment(name, null, "linkedAttachment"));
            }
            else
            {
                // PidTagAttachDataBinary.
                var data = BinaryProperty(storage, 0x3701);
                if (data == null)
                {
                    // Without a data stream there is nothing to write, so the attachment is listed
                    // as corrupt with no path.
                    attachments.Add(new EmailAttachment(name, null, "corrupt"));
                    continue;
                }

                // PidTagAttachContentId; PidTagAttachMimeTag.
                if (html is not null && StringProperty(storage, 0x3712, encoding) is { } cid && html.Contains($"cid:{cid}", StringComparison.OrdinalIgnoreCase))
                {
                    // When the attachment has no MIME tag, the data: URL uses
                    // application/octet-stream.
                    html = InlineCid(html, cid, StringProperty(storage, 0x370E, encoding) ?? "application/octet-stream", data);
                    continue;
                }

                // As in the MIME reader, the file index is the count of attachments already
                // listed, including flagged ones, so inlined attachments leave no gap.
                var dest = AttachmentPath(workDir, attachments.Count, name);
                File.WriteAllBytes(dest, data);
                attachments.Add(new EmailAttachment(name, dest, IsEmbeddedMessage(name) ? "nestedEmail" : null));
            }
        }

        // PidTagSenderName; PidTagSenderSmtpAddress, else PidTagSenderEmailAddress.
        var senderName = StringProperty(root, 0x0C1A, encoding);
        var senderAddress = StringProperty(root, 0x5D01, encoding) ?? StringProperty(root, 0x0C1F, encoding);
        // A name "Ann" with address "ann@x" gives "Ann <ann@x>". An address equal to the name, or
        // missing, gives just the name. With no name, the address is used as is, possibly null.
        var from = senderName == null
            ? senderAddress
            : senderAddress == null || senderAddress == senderName ? senderName : $"{senderName} <{senderAddress}>";
        // PidTagBody.
        var text = StringProperty(root, 0x1000, encoding);

        // The compressed RTF body is decompressed only when neither an HTML nor a plain-text body
        // was found.
        return new Email(
            Subject: StringProperty(root, 0x0037, encoding) ?? "",
            From: from!,
            To: StringProperty(root, 0x0E04, encoding)!,
            Cc: NullIfBlank(StringProperty(root, 0x0E03, encoding)),
            // PidTagClientSubmitTime, else PidTagMessageDeliveryTime.
            Sent: TimeProperty(root, 0x0039) ?? TimeProperty(root, 0x0E06),
            TextBody: text,
            HtmlBody: html,
            Attachments: attachments,
            RtfBody: html == null && text == null ? ReadRtf(root) : null);
    }

    /// <summary>PidTagRtfCompressed, decompressed; null when absent or undecodable.</summary>
    private static byte[]? ReadRtf(Storage storage)
    {
        var compressed = BinaryProperty(storage, 0x1009);
        if (compressed == null)
        {
            return null;
        }

        try
        {
            return CompressedRtf.Decompress(compressed);
        }
        catch (InvalidDataException)
        {
            // A compressed stream that CompressedRtf rejects with InvalidDataException yields
            // null, so the message still reads without an RTF body.
            return null;
        }
    }

    private static Encoding EncodingFor(long? codePage)
    {
        // Null, zero, negative values and values of 65536 or more fall back to UTF-8 without
        // calling GetEncoding.
        if (codePage is not (> 0 and < 65536))
        {
            return Encoding.UTF8;
        }

        try
        {
            return Encoding.GetEncoding((int)codePage.Value);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException)
        {
            // A code page that is in range but unknown, even after the legacy provider is
            // registered, also falls back to UTF-8.
            return Encoding.UTF8;
        }
    }

    /// <summary>Unicode (001F) property stream, else the 8-bit (001E) one in the message's code page.</summary>
    private static string? StringProperty(Storage storage, int tag, Encoding encoding)
    {
        var unicode = ReadStream(storage, $"__substg1.0_{tag:X4}001F");
        if (unicode != null)
        {
            // The 001F stream is UTF-16LE. Trailing NUL terminators are trimmed from both forms.
            return Encoding.Unicode.GetString(unicode).TrimEnd('\0');
        }

        var ansi = ReadStream(storage, $"__substg1.0_{tag:X4}001E");
        if (ansi == null)
        {
            return null;
        }

        return encoding.GetString(ansi).TrimEnd('\0');
    }

    private static byte[]? BinaryProperty(Storage storage, int tag)
    {
        return ReadStream(storage, $"__substg1.0_{tag:X4}0102");
    }

    private static byte[]? ReadStream(Storage storage, string name)
    {
        if (!storage.TryOpenStream(name, out var stream) || stream == null)
        {
            return null;
        }

        using (stream)
        {
            // The whole stream is loaded into one array sized from its reported length.
            var bytes = new byte[stream.Length];
            stream.ReadExactly(bytes);
            return bytes;
        }
    }

    private static long? Int32Property(Storage storage, int headerSize, int tag)
    {
        // The property tag packs the MAPI id into the high 16 bits and type 0003 (32-bit integer)
        // into the low 16, so 0x3705 becomes 0x37050003.
        var value = FixedProperty(storage, headerSize, (uint)(tag << 16 | 0x0003));
        if (value == null)
        {
            return null;
        }

        // Only the first 4 of the 8 value bytes hold the integer.
        return BinaryPrimitives.ReadInt32LittleEndian(value);
    }

    private static DateTimeOffset? TimeProperty(Storage storage, int tag)
    {
        var value = FixedProperty(storage, 32, (uint)(tag << 16 | 0x0040));
        if (value == null)
        {
            return null;
        }

        // The 64-bit value is a Windows FILETIME. FromFileTime gives a local-offset value, which
        // is converted to UTF-0 offset here.
        return DateTimeOffset.FromFileTime(BinaryPrimitives.ReadInt64LittleEndian(value)).ToUniversalTime();
    }

    /// <summary>
    /// Looks up a fixed-length property in the storage's property stream: 16-byte entries after a
    /// header (32 bytes on the message root, 8 on an attachment), value in the last 8 bytes.
    /// </summary>
    private static byte[]? FixedProperty(Storage storage, int headerSize, uint propertyTag)
    {
        var data = ReadStream(storage, "__properties_version1.0");
        if (data == null)
        {
            return null;
        }

        // With a 32-byte header and a 64-byte stream, entries at offsets 32 and 48 are checked. A
        // trailing partial entry is ignored, and the first matching tag wins.
        for (int offset = headerSize; offset + 16 <= data.Length; offset += 16)
        {
            if (BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset)) == propertyTag)
            {
                return data[(offset + 8)..(offset + 16)];
            }
        }

        return null;
    }

    private static string InlineCid(string html, string contentId, string mimeType, byte[] data)
    {
        return html.Replace($"cid:{contentId}", $"data:{mimeType};base64,{System.Convert.ToBase64String(data)}", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Unique file path under the work directory, keeping only a short alphanumeric extension of the name.</summary>
    private static string AttachmentPath(string workDir, int index, string name)
    {
        var extension = Path.GetExtension(name);
        // ".pdf" is kept. A bare ".", an extension longer than 7 characters after the dot, or one
        // with non-alphanumeric characters is dropped. For "a.tar.gz" only ".gz" survives.
        if (extension.Length <= 1 || extension.Length > 8 || !extension.Substring(1).All(char.IsAsciiLetterOrDigit))
        {
            extension = "";
        }

        // The index plus a fresh GUID keeps paths distinct even when attachment names repeat. The
        // display name itself never reaches the file system.
        return Path.Combine(workDir, $"att-{index}-{Guid.NewGuid():N}{extension}");
    }

    internal static bool IsEmbeddedMessage(string name)
    {
        // The suffix check is case-insensitive, so "Fwd.MSG" counts. Both readers use it to flag
        // saved files as nested emails.
        return name.EndsWith(".msg", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase);
    }

    private static string? NullIfBlank(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
