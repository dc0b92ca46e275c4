/*
 * Holds the data for files picked from a document management system: a list of file entries plus a
 * cancellation flag. Each entry carries a URL, name and source, with optional display name, date
 * and size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lornetec.HttpListener.CompareTool.Services.V2
{
    public class PickFromDmsQueryResponse
    {
        public List<DmsFileInfo> Files { get; set; } = new();
        public bool Cancelled { get; set; } = false;
    }

    public class PickFromDmsResult
    {
        public List<DmsFileInfo> Files { get; set; } = new();
        public bool Cancelled { get; set; } = false;
    }

    public class DmsFileInfo
    {
        public string Url { get; set; } = "";
        public string FileName { get; set; } = "";
        public string FileSource { get; set; } = "";
        public string? DisplayName { get; set; }
        public string? LastModified { get; set; }
        public long? SizeBytes { get; set; }
    }
}
