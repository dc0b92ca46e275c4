namespace Lornetec.Sweeper.UI.Ipc.Resolvers;

/// <summary>
/// One file pulled from an external source, with its downloaded name, content and
/// version. Produced by <see cref="IImanageFileDownloader.DownloadAsync"/>.
/// </summary>
internal readonly record struct DownloadedFile(
    string FileName,
    byte[] Content,
    long? Version = null,
    string? DisplayVersion = null);
