/*
 * Builds an HtmlTable from a table node, keeping only rows and their td or th cells; anything else
 * under table or tr, such as a caption or stray text, is dropped.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using HtmlAgilityPack;


internal class TableConverter : INodeConverter
{
  #region Fields

  private readonly INodeConverter NodeConverter;

  #endregion

  #region Constructors

  public TableConverter(INodeConverter nodeConverter)
  {
    this.NodeConverter = nodeConverter;
  }

  #endregion

  #region Methods

  public void Convert(HtmlNode node, HtmlContainer targetParent)
  {
    Assert.That(node.Name == H.table, "node.Name == H.table");

    var table = new HtmlTable(AttributeConverter.GetAttributes(node));

    // Rows inside thead, tbody and tfoot come first, in section order, followed by rows placed
    // directly under table. So a table holding row A directly and then a tbody with row B yields B
    // followed by A.
    foreach (var child in node.ChildNodes.Where(n => n.Name.IsAnyOf(H.thead, H.tbody, H.tfoot))
      .SelectMany(container => container.Elements(H.tr))
      .Concat(node.Elements(H.tr)))
    {
      table.Add(this.ConvertTableRow(child));
    }
    targetParent.Add(table);
  }

  private HtmlTableRow ConvertTableRow(HtmlNode node)
  {
    var attrs = AttributeConverter.GetAttributes(node);

    var contents = node.ChildNodes.Where(n => n.Name.IsAnyOf(H.td, H.th));
    var row = new HtmlTableRow(attrs);

    foreach (var n in contents)
    {
      var cell = new HtmlTableCell(AttributeConverter.GetAttributes(n));

      foreach (var child in n.ChildNodes)
        this.NodeConverter.Convert(child, cell);

      // Runs after all children are converted, so the cell works on its complete content.
      cell.ConvertChildrenToBlockContent();

      row.Add(cell);
    }
    return row;
  }

  #endregion
}
