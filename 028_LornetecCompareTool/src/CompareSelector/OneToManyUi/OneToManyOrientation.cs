namespace Lornetec.CompareTool.CompareSelector.OneToManyUi
{
    /// <summary>
    /// Whether one reference file is compared against many, or many against one.
    /// </summary>
    internal enum OneToManyOrientation
    {
        OneToMany,
        ManyToOne,
    }
}
