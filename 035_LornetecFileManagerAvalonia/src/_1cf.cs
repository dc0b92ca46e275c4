/*
 * Immutable host settings: web bundle address, local files root and custom scheme name.
 */
namespace Lornetec.FileManager.Avalonia;

public sealed record FileManagerHostOptions(string BundleAddress, string LocalFilesRoot, string CustomSchemeName);
