namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// How the input files of a comparison are arranged in the selector.
/// </summary>
public enum ComparisonLayout
{
    Single,
    SingleSelection,
    MultipleSelectionSingleSide,
    Pairs,
    OneToMany,
    ManyToOne,
    Timeline,
}
