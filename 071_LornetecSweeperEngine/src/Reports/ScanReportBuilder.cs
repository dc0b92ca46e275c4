/*
 * Collects metadata found while scanning, keyed by resource path, and builds a ScanReport.
 * FileScanBuilder fixes a path and maps child paths to resource paths extended beneath it.
 */
using Lornetec.Utilities.NetStandard;
using FSPath = Lornetec.Utilities.NetStandard.Files.FilePath;

namespace Lornetec.Sweeper.Engine.Reports;

class ScanReportBuilder : ReportBuilder<MetadataEntry>
{
    public FileScanBuilder WithPath(ResourcePath path) => new(this, path);

    /// <summary>
    /// Without an entry the path is still registered, so it appears in the report as a file with no
    /// metadata. Duplicate entries collapse in the set.
    /// </summary>
    public void Add(ResourcePath path, MetadataEntry? entry = null)
    {
        var set = EntriesOf(path);
        if (entry is not null)
            set.Add(entry);
    }

    public ScanReport BuildReport() =>
        new(
            Files: BuildFiles((path, entries, isEmbeddedFile) => new FileSummary(path, entries, isEmbeddedFile)),
            Issues: _issues
        );
}

record FileScanBuilder(ScanReportBuilder Report, ResourcePath Path)
{
    public void Add(Issue issue) => Report.Add(Path, issue);

    public void Add(MetadataEntry entry) => Report.Add(Path, entry);

    public void AddChild(string childPath, MetadataEntry entry) =>
        Report.Add(Path.Extend(ResourceId.From((FSPath)childPath)), entry);

    public void AddChild(string childPath, Issue issue) =>
        Report.Add(Path.Extend(ResourceId.From((FSPath)childPath)), issue);
}
