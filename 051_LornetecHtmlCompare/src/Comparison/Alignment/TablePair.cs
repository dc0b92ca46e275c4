/*
 * Holds a left and a right HtmlTable together as one IBlockContentGroup.
 */
namespace Lornetec.Html.Compare.Comparison.Alignment;

using Lornetec.Html.Model.Elements;

internal record TablePair(
    HtmlTable Left,
    HtmlTable Right) : IBlockContentGroup;
