/*
 * Load and save flag sets. Each named value is a distinct bit, so values combine with | into one
 * argument.
 */
namespace Lornetec.Xml;

[Flags]
public enum LoadOptions
{
    None = 0,
    PreserveWhitespace = 1,
    SetBaseUri = 2,
    SetLineInfo = 4,
}

[Flags]
public enum SaveOptions
{
    None = 0,
    DisableFormatting = 1,
    OmitDuplicateNamespaces = 2,
}
