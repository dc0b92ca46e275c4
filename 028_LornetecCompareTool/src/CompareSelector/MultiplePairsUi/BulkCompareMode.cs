namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi
{
    /// <summary>
    /// The shape of a bulk comparison.
    /// </summary>
    public enum BulkCompareMode
    {
        None,
        OneToOne,
        OneToMany,
        MultiplePairs,
        MultipleOlder,
        MultipleNewer,
        Custom,
    }
}
