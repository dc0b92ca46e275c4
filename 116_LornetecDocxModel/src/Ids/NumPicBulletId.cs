/*
 * Wraps a picture-bullet identifier string, read from a raw string or an XML attribute.
 */
using System.Diagnostics.CodeAnalysis;

using Lornetec.Xml;

#nullable enable 
namespace Lornetec.Docx.Model.Ids;

public sealed record NumPicBulletId(string Id) 
{
    public string Id { get; init; } = Id;
    public static NumPicBulletId From(string id) => new (id);
    /// <summary>
    /// A null attribute yields null; the annotation tells callers a non-null attribute gives a
    /// non-null id.
    /// </summary>
    [return: NotNullIfNotNull(nameof(attr))]
    internal static NumPicBulletId? From(IReadOnlyXAttribute? attr) =>
        attr is not null ? From(attr.Value) : null;

    public override string ToString() => Id;
}
