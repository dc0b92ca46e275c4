using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// The published object inventory for one mark, under one file-source input. `InputHash`
/// is the file-source input hash of pdf slots. Images follow a three-way rule: `Images`
/// lists what was rendered, `ImagesUnread` lists pages a successful sample found nothing
/// on, and `ImagesUnlisted` lists pages that were not rendered at all.
/// `ImagesKnown(page)` is the lookup.
/// </summary>
public sealed record MarkInventory(
    string InputHash,
    int PageCount,
    IReadOnlyList<PlacedImage> Images,
    IReadOnlyList<int> ImagesUnread,
    IReadOnlyList<InventoryObject> Objects
) {
    /// <summary>
    /// The pages whose images are not listed because nothing was ever produced for them.
    /// </summary>
    public IReadOnlyList<int> ImagesUnlisted { get; init; } = [];

    /// <summary>Whether images are known for `page`: it is in neither `ImagesUnread` nor `ImagesUnlisted`.</summary>
    public bool ImagesKnown(int page) =>
        !ImagesUnread.Contains(page) && !ImagesUnlisted.Contains(page);
}

/// <summary>
/// One inventoried object. `Kind` is `"symbol"` | `"outline"` | `"annotation"` |
/// `"info"` | `"xmp"`. `Ref` is a transitory public reference, stable only while
/// `InputHash` remains the same. `Page` is the bound page when one applies; `Redaction`
/// is the object's own redaction state.
/// </summary>
public sealed record InventoryObject(string Kind, string Ref, int? Page, ObjectRedaction Redaction);

/// <summary>
/// Transitory public references for inventory objects.
/// </summary>
public static class InventoryRefs {
    /// <summary>Annotation: the verbatim /NM name string.</summary>
    public static string AnnotationName(string nm) => "nm:" + nm;

    /// <summary>Any object's positional form: the page's `index`th inventory entry.</summary>
    public static string Positional(string inputHash, int page, int index) => $"at:{inputHash}:{page}:{index}";

    /// <summary>Outline: the [title, …] path as JSON.</summary>
    public static string Outline(IReadOnlyList<string> path) => System.Text.Json.JsonSerializer.Serialize(path);

    /// <summary>Info: the bare entry key.</summary>
    public static string Info(string key) => "info:" + key.TrimStart('/');

    /// <summary>XMP: the property name.</summary>
    public static string Xmp(string property) => "xmp:" + property;
}
