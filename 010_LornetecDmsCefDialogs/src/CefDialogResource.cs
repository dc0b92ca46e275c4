/*
 * Pairs a URL with its bytes, a MIME type and a one-time-use flag.
 */
namespace Lornetec.Dms.CefDialogs;

public sealed record CefDialogResource(Uri Url, byte[] Bytes, string MimeType, bool OneTimeUse = false);
