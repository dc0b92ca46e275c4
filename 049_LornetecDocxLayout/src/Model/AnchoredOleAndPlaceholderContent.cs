namespace Lornetec.Docx.Layout.Model;

/// <summary>An embedded OLE object resolved to a fallback image.</summary>
public sealed record AnchoredOleContent(
    AnchoredPictureContent? Fallback = null,
    string? ProgId = null) : AnchoredObjectContent;

/// <summary>An anchored object that could not be materialized.</summary>
public sealed record AnchoredPlaceholderContent(string Reason) : AnchoredObjectContent;
