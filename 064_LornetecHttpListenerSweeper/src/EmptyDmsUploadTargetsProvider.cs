/*
 * Reports no enabled DMS upload targets, so DMS export rejects every exporter.
 */
namespace Lornetec.HttpListener.Sweeper;

public sealed class EmptyDmsUploadTargetsProvider : IDmsUploadTargetsProvider
{
    public IReadOnlyList<string> GetEnabledTargets() => Array.Empty<string>();
}
