namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Each constant is a camelCase string code naming one kind of template problem, so issue kinds
/// travel and compare as plain strings instead of enum values. The eighteen codes are all distinct,
/// and that lets one code identify one issue kind. Changing a value alters any comparison or stored
/// record that uses that exact string.
/// </summary>
public static class TemplateIssues
{
    public const string Unreadable = "unreadable";
    public const string Macro = "macro";
    public const string TrackedChange = "trackedChange";
    public const string Comment = "comment";
    public const string HiddenText = "hiddenText";
    public const string EmbeddedObject = "embeddedObject";
    public const string DataBinding = "dataBinding";
    public const string ExternalLink = "externalLink";
    public const string Field = "field";
    public const string UnknownToken = "unknownToken";
    public const string BindStyle = "bindStyle";
    public const string PaperSize = "paperSize";
    public const string ImageFormat = "imageFormat";
    public const string ImageMetadata = "imageMetadata";
    public const string MissingFont = "missingFont";
    public const string ShortBody = "shortBody";
    public const string InvisibleText = "invisibleText";
    public const string Removed = "removed";
}
