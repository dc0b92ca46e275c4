using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model;

/// <summary>
/// The root of the internal document model: the html element, holding the body that the parser
/// converts.
/// </summary>
[HtmlTag("html")]
public sealed class HtmlDocument : HtmlContainer
{
    public HtmlDocument()
        : base(null)
    {
    }

    public HtmlDocument(HtmlBody body)
        : base(null)
    {
        Add(body);
    }

    /// <summary>
    /// Null until a body has been added.
    /// </summary>
    public HtmlBody? Body => Element<HtmlBody>();
}
