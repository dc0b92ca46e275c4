/*
 * Dispatches each parsed HtmlAgilityPack node to a converter chosen by node type and tag name. It
 * is also the INodeConverter handed to most of those converters, so the table, list and other
 * converters convert their children by calling back into this dispatch. The constructor creates
 * each converter once per dispatcher and passes the options' list, block and body settings into
 * them. Convert looks up a converter; when the lookup yields null, it logs a warning and uses the
 * fallthrough converter instead.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Processing;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using HtmlAgilityPack;

using log4net;


internal class NodeConverter : INodeConverter
{
  #region Logging

  private static readonly ILog Log = LogManager.GetLogger(typeof(NodeConverter));

  #endregion
  #region Fields

  /// <summary>
  /// Local aliases for the three HtmlNodeType values that LookupNodeConverter tests; any other node
  /// type reaches its element assertion.
  /// </summary>
  const HtmlNodeType NodeType_Comment = HtmlNodeType.Comment;
  const HtmlNodeType NodeType_Element = HtmlNodeType.Element;
  const HtmlNodeType NodeType_Text = HtmlNodeType.Text;

  /// <summary>
  /// Shared by TextConverter, which reads its current attributes, and by every inline formatting
  /// tag from span to font in the lookup.
  /// </summary>
  private readonly AttributeMergingConverter RunContainerConverter;
  private readonly TextConverter TextConverter;
  private readonly TableConverter TableConverter;

  private readonly ListItemConverter ListItemConverter;
  private readonly OrderedListConverter OrderedListConverter;
  private readonly UnorderedListConverter UnorderedListConverter;

  private readonly HeadingConverter HeadingConverter;
  private readonly BlockContainerConverter DivConverter;
  private readonly BlockContainerConverter BlockQuoteConverter;
  private readonly BasicConverter HeadConverter;
  private readonly BasicConverter BodyConverter;
  private readonly BasicConverter ParagraphConverter;
  private readonly BasicConverter HyperlinkConverter;
  private readonly BasicConverter ImageConverter;
  private readonly BasicConverter SuperscriptConverter;
  private readonly BasicConverter SubscriptConverter;
  private readonly CenterConverter CenterConverter;

  /// <summary>
  /// Handles names absent from the lookup, as well as pre, code, and a tags that are not run
  /// content.
  /// </summary>
  private readonly FallthroughConverter FallthroughConverter;
  /// <summary>
  /// Mapped from the style, script and o_p entries of the lookup.
  /// </summary>
  private readonly IgnoringConverter IgnoringConverter;

  #endregion
  #region Constructors

  /// <summary>
  /// Order matters where one converter is passed to another. RunContainerConverter must exist
  /// before TextConverter, ListItemConverter before both list converters, and DivConverter before
  /// CenterConverter, or they would receive null. Converters given this receive a dispatcher whose
  /// constructor has not finished yet.
  /// </summary>
  public NodeConverter(ProcessingOptions options)
  {
    this.IgnoringConverter = new();
    this.RunContainerConverter = new(this);
    this.TextConverter = new(this.RunContainerConverter);
    this.TableConverter = new(this);
    this.ListItemConverter = new(this);
    this.OrderedListConverter = new(
      nodeConverter: this,
      listItemConverter: this.ListItemConverter,
      listHandling: options.ListHandling
    );
    this.UnorderedListConverter = new(
      nodeConverter: this,
      listItemConverter: this.ListItemConverter,
      listHandling: options.ListHandling
    );
    this.HeadingConverter = new(this);

    // div and blockquote share BlockContainerConverter and options.BlockHandling; they differ only
    // in the element the factory creates.
    this.DivConverter = new(
      nodeConverter: this,
      mode: options.BlockHandling,
      factory: attrs => new HtmlDiv(attrs)
    );
    this.BlockQuoteConverter = new(
      nodeConverter: this,
      mode: options.BlockHandling,
      factory: attrs => new HtmlBlockQuote(attrs)
    );

    this.HeadConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlHead(attrs)
    );
    // Only the Normalise setting turns on normalising for body; every other BasicConverter here
    // passes true.
    this.BodyConverter = new(
      nodeConverter: this,
      normaliseBlockContent: options.DirectBodyContentHandling == DirectBodyContentHandling.Normalise,
      factory: attrs => new HtmlBody(attrs)
    );

    this.ParagraphConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlParagraph(attrs) { TagNameOverride = H.p }
    );
    this.HyperlinkConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlHyperlink(attrs)
    );
    this.ImageConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlImage(attrs)
    );
    this.SuperscriptConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlSup(attrs)
    );
    this.SubscriptConverter = new(
      nodeConverter: this,
      normaliseBlockContent: true,
      factory: attrs => new HtmlSub(attrs)
    );
    // center is handled by the div converter directly rather than through this dispatcher.
    this.CenterConverter = new(
      divConverter: this.DivConverter
    );

    this.FallthroughConverter = new(
      nodeConverter: this
    );
  }

  #endregion

  #region Methods

  /// <summary>
  /// Returns null for comments and for element names with no case, and Convert treats both as
  /// unhandled.
  /// </summary>
  private INodeConverter? LookupNodeConverter(HtmlNode node)
  {
    // Comments return null just like unknown tags, so Convert logs them as unhandled and hands
    // them to the fallthrough converter rather than dropping them.
    if (node.NodeType == NodeType_Comment)
      return null;

    if (node.NodeType == NodeType_Text)
      return this.TextConverter;

    // Anything that is not a comment, text or element node is asserted against here, before its
    // name is examined.
    Assert.That(node.NodeType == NodeType_Element, "node.NodeType == Agility.HtmlNodeType.Element");

    // Names are matched exactly against node.Name. h1 to h6 share one converter, a is routed by
    // node.IsRunContentElement() to the hyperlink or fallthrough converter, and br goes to
    // TextConverter, which turns it into a carriage-return text element.
    INodeConverter nodeConverter = node.Name switch
    {
      H.br => this.TextConverter,

      H.table => this.TableConverter,

      H.head => this.HeadConverter,
      H.body => this.BodyConverter,

      H.div => this.DivConverter,
      H.p => this.ParagraphConverter,
      H.li => this.ListItemConverter,

      H.ol => this.OrderedListConverter,
      H.ul => this.UnorderedListConverter,

      H.h1 => this.HeadingConverter,
      H.h2 => this.HeadingConverter,
      H.h3 => this.HeadingConverter,
      H.h4 => this.HeadingConverter,
      H.h5 => this.HeadingConverter,
      H.h6 => this.HeadingConverter,

      H.a => node.IsRunContentElement() ?
        this.HyperlinkConverter : this.FallthroughConverter,
      H.img => this.ImageConverter,
      H.sup => this.SuperscriptConverter,
      H.sub => this.SubscriptConverter,

      H.blockquote => this.BlockQuoteConverter,

      H.center => this.CenterConverter,

      H.span => this.RunContainerConverter,
      H.b => this.RunContainerConverter,
      H.strong => this.RunContainerConverter,
      H.i => this.RunContainerConverter,
      H.em => this.RunContainerConverter,
      H.u => this.RunContainerConverter,
      H.s => this.RunContainerConverter,
      H.strike => this.RunContainerConverter,
      H.font => this.RunContainerConverter,

      H.pre => this.FallthroughConverter,
      H.code => this.FallthroughConverter,

      H.o_p => this.IgnoringConverter,
      H.style => this.IgnoringConverter,
      H.script => this.IgnoringConverter,

      _ => null!
    };
    return nodeConverter;
  }

  /// <summary>
  /// Example: a video element has no case, so the lookup yields null, a warning naming video is
  /// logged, and FallthroughConverter converts it into parent.
  /// </summary>
  public void Convert(HtmlNode node, HtmlContainer parent)
  {
    var converter = this.LookupNodeConverter(node);
    if (converter is null)
    {
      Log.Warn($"unhandled tag name: {node.Name}");
      // fallthrough conversion
      this.FallthroughConverter.Convert(node, parent);
      return;
    }
    converter.Convert(node, parent);
  }

  #endregion
}
