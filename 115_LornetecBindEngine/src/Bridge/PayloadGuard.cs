using Lornetec.Bind.Types;
using System.Text.Json;

namespace Lornetec.Bind.Engine.Bridge;

/// <summary>
/// The response payload policy of the query bridge:
/// inline at or under <see cref="InlineLimit"/> bytes; over the limit degrades to a
/// <see cref="ViewUrlDto"/> stub (knob on + view) or, up to the hard ceiling, the answer
/// inline; over the ceiling is a typed refusal.
/// </summary>
public sealed class PayloadGuard(ViewUrlStore views, bool viewUrls = false)
{
    /// <summary>The inbound tx buffer limit.</summary>
    public const int InboundLimit = 100 * 1024;

    /// <summary>The inline result limit: over it degrades to a view-URL stub or a
    /// payloadTooLarge refusal — never a silent truncation.</summary>
    public const int InlineLimit = 256 * 1024;

    /// <summary>The hard inline ceiling; past it is a payloadTooLarge refusal.</summary>
    public const int HardCeiling = 1024 * 1024;

    /// <summary>The guard policy: the answer as-is, its view-URL stub when it is over the
    /// inline limit and the knob is on with a view, or a refusal past the ceiling.</summary>
    public byte[] Guard(string query, ReadOnlySpan<byte> request, (string Url, long View)? view, byte[] result)
    {
        // At or under 256 KiB (262,144 bytes) the bytes go back untouched, so a result of exactly
        // that size is still inline.
        if (result.Length <= InlineLimit)
            return result;
        // A stub needs both the knob on and a caller-supplied view; the stored result is then
        // reached through the URL that Put returns.
        if (viewUrls && view is { } v)
            return JsonSerializer.SerializeToUtf8Bytes(
                new ViewUrlDto { Url = views.Put(v.Url, query, request, v.View, result) },
                BindJson.Options);
        // Without a stub, results from 256 KiB up to 1 MiB (1,048,576 bytes) still go inline.
        if (result.Length <= HardCeiling)
            return result;
        // The refusal carries the actual size and the ceiling, e.g. bytes 1,200,000 against limit
        // 1,048,576.
        throw new BindQueryException("payloadTooLarge",
            new Dictionary<string, object?> { ["bytes"] = result.Length, ["limit"] = HardCeiling });
    }
}
