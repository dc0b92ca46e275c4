/*
 * Holds a left and a right HtmlBlockContainerEnd together as one IBlockContentGroup.
 */
namespace Lornetec.Html.Compare.Comparison.Alignment;

using Lornetec.Html.Model.Elements;

internal record BcEndPair(
    HtmlBlockContainerEnd Left,
    HtmlBlockContainerEnd Right) : IBlockContentGroup;
