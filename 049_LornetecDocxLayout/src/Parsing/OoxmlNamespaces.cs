/*
 * Namespace URIs as compile-time constants: the main WordprocessingML namespace and two later
 * extension namespaces, usable in switch cases and attribute arguments.
 */
namespace Lornetec.Docx.Layout.Parsing;

internal static class OoxmlNamespaces
{
    public const string WordprocessingMl = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
    public const string W14 = "http://schemas.microsoft.com/office/word/2010/wordml";
    public const string W15 = "http://schemas.microsoft.com/office/word/2012/wordml";
}
