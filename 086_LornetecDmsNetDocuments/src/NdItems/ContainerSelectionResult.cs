/*
 * Immutable selection outcome. The shared Cancel value marks a cancelled dialog, with every
 * identifier and ProfileAttributes null.
 */
using NetDocuments.Client.COM.Interfaces;

namespace Lornetec.Dms.NetDocuments.NdItems;

public sealed record ContainerSelectionResult(
    bool Cancelled,
    string? CabinetId,
    string? ContainerId,
    string? ContainerPath,
    IProfileAttributesCollection? ProfileAttributes = null)
{
    public static readonly ContainerSelectionResult Cancel = new(true, null, null, null);
}
