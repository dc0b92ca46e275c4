/*
 * Name strings for the redline HTML output: Style is an attribute name, and the rest are element
 * tags.
 */
namespace Lornetec.Docx.Redline.Html
{
    public static class H
    {
        public const string Html = "html";
        public const string Body = "body";
        public const string Span = "span";
        public const string Div = "div";
        public const string P = "p";
        public const string H1 = "h1";
        public const string H2 = "h2";
        public const string Table = "table";
        public const string Tr = "tr";
        public const string Td = "td";
        public const string Br = "br";
        public const string Style = "style";
        public const string Li = "li";
    }
}
