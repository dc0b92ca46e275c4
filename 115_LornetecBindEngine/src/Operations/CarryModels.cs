using System;
using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

/// <summary>
/// A mark to be carried. Using <see cref="MarkId"/> prefers that
/// mark's durable composed anchor; null inlines <paramref name="Anchor"/>
/// + <paramref name="Rects"/> + <paramref name="Intent"/>. A rect-only
/// ref with neither anchor nor rects matches but places nothing.
/// </summary>
public sealed record CarriedMarkRef(
    string? MarkId,
    int? Page,
    MarkAnchor Anchor,
    IReadOnlyList<PdfRect>? Rects,
    MarkIntent? Intent = null);

/// <summary>
/// Placement request aligning a versioned source PDF's marks
/// onto a possibly edited target version.
/// </summary>
/// <remarks>
/// Each version carries a PDF SHA-256 identifying the byte artifact the
/// mark rects/anchors live on; null omits the identity check. A document
/// still in progress supplies an explicit <c>{Version, Sha256}</c>
/// reference until publication.
/// </remarks>
public sealed record CarryAlignRequest(
    string DocumentId,
    int FromVersion,
    int ToVersion,
    IReadOnlyList<CarriedMarkRef> Marks)
{
    /// <summary>
    /// Init-only and outside the positional constructor, so callers set it with an object
    /// initializer, and it stays null if left unset. Deconstruct skips it, but record equality
    /// still compares it.
    /// </summary>
    public string? FromSha256 { get; init; }

    /// <summary>
    /// Set independently of FromSha256, so either hash may be present without the other.
    /// </summary>
    public string? ToSha256 { get; init; }
}

/// <summary>
/// Alignment outcome for one ref, index-identified. Matched refs carry
/// the placement's location, absent when the mark carried no rects;
/// unmatched refs carry neither.
/// </summary>
public sealed record CarryPlacement(
    string? MarkId,
    bool Matched,
    double? Quality = null,
    int? Page = null,
    IReadOnlyList<PdfRect>? Rects = null,
    MarkIntent? Intent = null);
