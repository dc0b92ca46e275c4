/*
 * Immutable record for one trusted export: name, SHA-256 hash, owning IDs and UTC expiry.
 */
namespace Lornetec.HttpListener.Sweeper;

public sealed record DesktopExportTrustEntry(
    string Name,
    string Sha256,
    string ProfileId,
    string ExportId,
    DateTime ExpiresAtUtc);
