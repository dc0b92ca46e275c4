#nullable enable
namespace Lornetec.Office.Mip;

/// <summary>
/// The outcome of sniffing a file for sensitivity metadata.
/// </summary>
public sealed record MipSniffResult(MipFileClass Class, string? Evidence);
