namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// How files reached the multiple-pairs grid; reported to telemetry.
    /// </summary>
    public enum BulkFileSource
    {
        Drop,
        AddVersions,
        CompareWithLatest,
        TileBrowse,
        Column,
        VersionSelect,
    }
}
