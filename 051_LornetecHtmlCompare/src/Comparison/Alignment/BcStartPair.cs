/*
 * Holds a left and a right HtmlBlockContainerStart together as one IBlockContentGroup.
 */
namespace Lornetec.Html.Compare.Comparison.Alignment;

using Lornetec.Html.Model.Elements;

internal record BcStartPair(
    HtmlBlockContainerStart Left,
    HtmlBlockContainerStart Right) : IBlockContentGroup;
