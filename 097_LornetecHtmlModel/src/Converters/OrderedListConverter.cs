/*
 * Converts an ol node in one of two ways, chosen by the ListHandling passed in. With None it
 * builds an HtmlOrderedList, converts every child node into it through the shared dispatcher, and
 * only then adds the list to the parent. With UnwrapListContainers no list element is made: each
 * node from the ordered marker generator is converted straight into the parent and then given its
 * marker.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists;
using Lornetec.Html.Model.Processing;
using Lornetec.Utilities.NetStandard.Diagnostics;

using HtmlAgilityPack;


internal class OrderedListConverter : INodeConverter
{
  #region Fields

  private readonly INodeConverter NodeConverter;
  private readonly ListItemConverter ListItemConverter;
  private readonly ListHandling ListHandling;

  #endregion

  #region Constructors

  public OrderedListConverter(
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
          new HtmlOrderedList(AttributeConverter.GetAttributes(node));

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

  private void ConvertUnwrapping(HtmlNode node, HtmlContainer targetParent)
  {
    Assert.That(node.Name == H.ol, "node.Name == H.ol");

    var context = ListLevelContext.Ordered();
    // One id is taken before the loop, so every item converted from this list shares it.
    var listId = ListId.ForTreeOf(targetParent);

    foreach (var (n, marker) in
      OrderedListMarkerGenerator.GetMarkers(context, node))
    {
      var listItem = this.ListItemConverter.Convert(n, targetParent, listId);
      listItem.ListMarker = marker;
    }
  }

  #endregion
}
