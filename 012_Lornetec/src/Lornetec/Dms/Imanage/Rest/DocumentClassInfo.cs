using System.Collections.Generic;

namespace Lornetec.Dms.Imanage.Rest;

/// <summary>
/// Metadata for a single iManage document class.
/// </summary>
/// <param name="Id">Stable ID for this document class.</param>
/// <param name="Description">Human-readable label shown in the iManage UI.</param>
/// <param name="SubclassRequired">True if selecting this class also requires a subclass value.</param>
/// <param name="RequiredFields">
/// Names of additional fields that must be provided alongside the class ID when creating a document.
/// </param>
public sealed record DocumentClassInfo(
    string Id,
    string Description,
    bool SubclassRequired,
    IReadOnlyList<string> RequiredFields)
{
    /// <summary>
    /// A shared empty list for classes with no extra required fields, so callers can enumerate
    /// without a null check.
    /// </summary>
    public static readonly IReadOnlyList<string> NoFields = Array.Empty<string>();
}
