namespace Lornetec.Html.Compare.Comparison.Alignment;

/// <summary>
/// One aligned group of block content from the two versions: a pair of paragraphs, tables or
/// container markers, or runs of paragraphs that align together.
/// </summary>
internal interface IBlockContentGroup
{
}
