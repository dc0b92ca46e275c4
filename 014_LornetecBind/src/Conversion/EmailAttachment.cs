namespace Lornetec.Bind.Conversion;

/// <summary>
/// A file attached to a parsed <see cref="Email"/>.
/// </summary>
/// <param name="Name">Display filename (from the MIME Content-Disposition / MAPI attachment properties).</param>
/// <param name="Path">Path to the extracted bytes under the request's workDir, or null when not extracted.</param>
/// <param name="Failure">
/// Why the attachment needs special handling: a nested email, an embedded OLE object, a linked
/// attachment, or content that won't decode. <paramref name="Path"/> is null for all of these
/// except a nested email whose bytes were extracted as a .msg/.eml file.
/// </param>
public sealed record EmailAttachment(string Name, string? Path, string? Failure = null);
