/*
 * Describes a highlighted region on one page: its rectangles, optional outlines and label, plus a
 * paragraph index that is kept out of the serialized form. The constructor stores the caller's
 * arrays by reference without copying them, and the private setters give outside code no other way
 * to change them.
 */
namespace Lornetec.PDF.Compare.Changes;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Extensions;

[DataContract]
[Serializable]
public class RegionInformation
{
    private string myLabel;
    /// <summary>
    /// Omitted from the output when null, whereas Rectangles is required and is written even when
    /// null.
    /// </summary>
    [DataMember(Name = "label", EmitDefaultValue = false, IsRequired = false, Order = 0)]
    public string Label
    {
        get => myLabel;
        private set => myLabel = value;
    }

    private int myPageIndex;
    [DataMember(Name = "pageIndex", EmitDefaultValue = true, IsRequired = true, Order = 1)]
    public int PageIndex
    {
        get => myPageIndex;
        private set => myPageIndex = value;
    }

    private IReadOnlyList<RectangleInformation> myRectangles;
    [DataMember(Name = "rectangles", EmitDefaultValue = true, IsRequired = true, Order = 2)]
    public IReadOnlyList<RectangleInformation> Rectangles
    {
        get => myRectangles;
        private set => myRectangles = value;
    }

    private IReadOnlyList<PathInformation> myRegionOutlines;
    [DataMember(Name = "regionOutlines", EmitDefaultValue = false, IsRequired = false, Order = 3)]
    public IReadOnlyList<PathInformation> RegionOutlines
    {
        get => myRegionOutlines;
        private set => myRegionOutlines = value;
    }

    private int? myParagraphIndex;
    /// <summary>
    /// Ignored by serialization, so the paragraph index exists only in memory and does not appear
    /// in the JSON from ToString.
    /// </summary>
    [IgnoreDataMember]
    public int? ParagraphIndex
    {
        get => myParagraphIndex;
        private set => myParagraphIndex = value;
    }

    public RegionInformation(
        int pageIndex,
        int? paragraphIndex,
        PathInformation[] regionOutlines,
        RectangleInformation[] rectangles,
        string label = null)
    {
        PageIndex = pageIndex;
        ParagraphIndex = paragraphIndex;
        RegionOutlines = regionOutlines;
        Rectangles = rectangles;
        Label = label;
    }

    public override string ToString() => this.ToJson().AssertNotNull();

    /// <summary>
    /// Tuple equality compares both parts, and a null paragraph matches only another null, so (2,
    /// null) differs from (2, 0).
    /// </summary>
    public (int, int?) PageAndParagraphIndices => (PageIndex, ParagraphIndex);
}
