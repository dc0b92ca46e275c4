using System.Collections.Generic;

namespace Lornetec.Dms.Quaritra;

/// <summary>
/// Everything Renvobex 365 reported back about one dialog round trip.
/// </summary>
public sealed record QuaritraDialogResult(
    QuaritraDialogStatus Status,
    IReadOnlyList<QuaritraFileDescriptor> Files,
    string? ErrorMessage = null,
    QuaritraAccessToken? AccessToken = null);
