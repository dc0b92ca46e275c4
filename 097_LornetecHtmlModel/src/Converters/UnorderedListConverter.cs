/*
 * Converts a ul node in one of two ways, chosen by the ListHandling passed in. With None it builds
 * an HtmlUnorderedList, converts every child node into it through the shared dispatcher, and only
 * then adds the list to the parent. With UnwrapListContainers no list element is made: each node
 * from the unordered marker generator is converted straight into the parent and then given its
 * marker.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists;
using Lornetec.Html.Model.Processing;
using Lornetec.Utilities.NetStandard.Diagnostics;

using HtmlAgilityPack;


internal class UnorderedListConverter : INodeConverter
{
  #region Fields

  private readonly INodeConverter NodeConverter;
  private readonly ListItemConverter ListItemConverter;
  private readonly ListHandling ListHandling;

  #endregion

  #region Constructors

  public UnorderedListConverter(
    INodeConverter nodeConverter,
    ListItemConverter listItemConverter,
    ListHandling listHandling
  )
  {
    this.NodeConverter = nodeConverter;
    this.ListItemConverter = listItemConverter;
    this.ListHandling = listHandling;
  }

  #endregion

  #region Methods

  public void Convert(HtmlNode node, HtmlContainer targetParent)
  {
    switch (this.ListHandling)
    {
      case ListHandling.None:
      {
        var targetAncestor =
          new HtmlUnorderedList(AttributeConverter.GetAttributes(node));

        foreach (var child in node.ChildNodes)
          this.NodeConverter.Convert(child, targetAncestor);

        targetParent.Add(targetAncestor);
        break;
      }

      case ListHandling.UnwrapListContainers:
      {
        this.ConvertUnwrapping(node, targetParent);
        break;
      }
    }
  }

  private void ConvertUnwrapping(
    HtmlNode node,
    HtmlContainer targetParent
  )
  {
    Assert.That(node.Name == H.ul, "node.Name == H.ul");

    var context = ListLevelContext.Unordered();
    // One id is taken before the loop, so every item converted from this list shares it, as in the
    // ordered case.
    var listId = ListId.ForTreeOf(targetParent);

    foreach (var (n, marker) in
      UnorderedListMarkerGenerator.GetMarkers(context, node))
    {
      var listItem = this.ListItemConverter.Convert(n, targetParent, listId);
      listItem.ListMarker = marker;
    }
  }

  #endregion
}
