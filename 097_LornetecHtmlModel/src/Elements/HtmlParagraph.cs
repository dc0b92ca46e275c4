namespace Lornetec.Html.Model.Elements;

public sealed class HtmlParagraph : RevisableContainer, IBlockContent
{
    public HtmlParagraph(Attributes attributes)
        : base(attributes)
    {
        // Starts as a non-list paragraph; IsListItem is false until a real marker is set.
        ListMarker = new NullListMarker();

        TagNameOverride = "p";
    }

    private ListMarker _listMarker;

    /// <summary>
    ///   The list marker that should be prepended before the paragraph content.
    /// </summary>
    /// <remarks>
    ///   To support HTML -> RMD conversions, list mark serialization can be separated.
    /// </remarks>
    public ListMarker ListMarker
    {
        get => _listMarker;
        set => _listMarker = value;
    }

    private string _tagNameOverride;

    public string TagNameOverride
    {
        get => _tagNameOverride;
        set => _tagNameOverride = value;
    }

    // Tag name will vary based on whether a numbered or unordered list
    public override string TagName => TagNameOverride;

    public ListId? ListId { get; set; }

    public ListId? PreviousListId { get; set; }

    private ListMarker? _previousListMarker;

    /// <remarks>
    ///   Use when building RMD where RMD does not encode the list marker.
    /// </remarks>
    public ListMarker PreviousListMarker
    {
        // When no earlier marker was recorded, the current marker counts as the previous one, so
        // HasListItemChange reads false.
        get => _previousListMarker ?? ListMarker;
        set => _previousListMarker = value;
    }

    public bool IsListItem => ListMarker is not NullListMarker;

    /// <inheritdoc />
    public override HtmlElement Clone()
    {
        // The base copy does not carry list state or the tag override, so each is copied by hand;
        // markers are records and shared by reference.
        var copy = (HtmlParagraph)base.Clone();
        copy._previousListMarker = _previousListMarker;
        copy.ListMarker = ListMarker;
        copy.ListId = ListId;
        copy.PreviousListId = PreviousListId;
        copy.TagNameOverride = TagNameOverride;
        return copy;
    }

    /// <inheritdoc />
    public override HtmlContainer CloneWithoutChildren()
    {
        var copy = (HtmlParagraph)base.CloneWithoutChildren();
        copy._previousListMarker = _previousListMarker;
        copy.ListMarker = ListMarker;
        copy.ListId = ListId;
        copy.PreviousListId = PreviousListId;
        copy.TagNameOverride = TagNameOverride;
        return copy;
    }

    /// <summary>
    /// Compares marker text only, so a change of level or format with the same text does not count.
    /// </summary>
    public bool HasListItemChange => !string.Equals(ListMarker.Value, PreviousListMarker.Value);
}
