/*
 * Names HTML elements and attributes as string constants and groups element names into sets of
 * run, list and block content, which other code tests node names against. The sets overlap: ul, ol
 * and li are in both ListContent and BlockContent. The center element is in none of the sets, so
 * code that treats it as a block must add it separately.
 */
namespace Lornetec.Html.Model;

/// <summary>
///     Contains various HTML constant values.
/// </summary>
public static class H
{
    #region Elements
    /// <summary>
    /// Each value is the lower-case tag name, so the sets built from these constants match only
    /// lower-case node names.
    /// </summary>
    public const string html = "html";
    public const string body = "body";

    public const string head = "head";

    public const string span = "span";
    public const string div = "div";
    public const string p = "p";

    public const string h1 = "h1";
    public const string h2 = "h2";
    public const string h3 = "h3";
    public const string h4 = "h4";
    public const string h5 = "h5";
    public const string h6 = "h6";

    public const string table = "table";

    public const string thead = "thead";
    public const string tbody = "tbody";
    public const string tfoot = "tfoot";

    public const string tr = "tr";
    public const string td = "td";
    public const string th = "th";

    public const string br = "br";

    public const string ol = "ol";
    public const string ul = "ul";
    public const string li = "li";

    public const string b = "b";
    public const string i = "i";
    public const string em = "em"; // equivalent to i
    public const string strong = "strong"; // equivalent to b
    public const string u = "u";
    public const string s = "s";
    public const string strike = "strike"; // equivalent to s

    public const string sup = "sup";
    public const string sub = "sub";

    public const string a = "a";
    public const string img = "img";
    public const string blockquote = "blockquote";
    public const string font = "font";

    public const string center = "center"; // equivalent to <p style="text-align: center;">...</p>

    public const string pre = "pre";
    public const string code = "code";

    public const string section = "section";
    public const string article = "article";
    public const string header = "header";
    public const string footer = "footer";
    public const string address = "address";
    public const string aside = "aside";
    public const string nav = "nav";
    public const string main = "main";
    public const string figure = "figure";
    public const string figcaption = "figcaption";

    public const string dl = "dl";
    public const string dt = "dt";
    public const string dd = "dd";

    public const string caption = "caption";

    public const string hr = "hr";

    /// <summary>Word's empty-paragraph placeholder element.</summary>
    public const string o_p = "o:p";

    public const string script = "script";
    public const string style = "style";

    /// <summary>
    /// These are elements that sit inside a line of text. br, img and the Word placeholder are
    /// members too, but the whitespace stripper treats them as fixed positions rather than as
    /// containers whose children it trims. The placeholder is listed as the literal "o:p", which
    /// equals o_p.
    /// </summary>
    public static readonly HashSet<string> RunContent =
    [
        span,
        b,
        i, em,
        s, u, strike,
        sup, sub,
        a, img,
        br,
        strong,
        code,
        font,
        "o:p"
    ];

    public static readonly HashSet<string> ListContent =
    [
        ol,
        ul,
        li
    ];

    /// <summary>
    /// Whitespace-only text beside any of these elements, or beside center, is removed by the
    /// whitespace stripper.
    /// </summary>
    public static readonly HashSet<string> BlockContent =
    [
        p,
        div,
        section, article, header, footer, address, aside, nav, main,
        h1, h2, h3, h4, h5, h6,
        ul, ol, li,
        dl, dt, dd,
        table, thead, tbody, tfoot, tr, td, th,
        blockquote,
        pre,
        hr,
        figure, figcaption, caption
    ];
    #endregion

    #region Attributes
    /// <summary>
    /// The @ prefix lets the C# keyword class serve as the member name; its value is still "class".
    /// </summary>
    public const string @class = "class";
    public const string colspan = "colspan";

    public const string type = "type";
    public const string start = "start";
    public const string reversed = "reversed";

    public const string size = "size";
    public const string color = "color";
    public const string face = "face";
    #endregion
}
