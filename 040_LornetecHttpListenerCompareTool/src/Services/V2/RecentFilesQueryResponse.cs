/*
 * Recent file entries, each with name, path, last access time and source; the list starts as an
 * empty array.
 */
using System;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class RecentFilesQueryResponse
{
    public RecentFileDto[] Files { get; set; } = System.Array.Empty<RecentFileDto>();
}

public class RecentFileDto
{
    public string Name { get; set; } = "";
    public string Path { get; set; } = "";
    public DateTime LastAccessed { get; set; }
    public string Source { get; set; } = "";
}
