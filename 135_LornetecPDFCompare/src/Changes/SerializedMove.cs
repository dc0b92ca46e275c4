/*
 * Carries one moved block of text for serialization: a move id, the text and page regions on the
 * left and right sides, and edits within the move keyed by an integer. Every member except
 * SubChanges is set once in the constructor through readonly fields, and the arrays and the
 * dictionary are kept by reference.
 */
namespace Lornetec.PDF.Compare.Changes;

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using static Change.ChangeKind;

[DataContract]
[Serializable]
public class SerializedMove
{
    /// <summary>
    /// Static and fixed to Move, so every instance reports the same kind whatever the constructor
    /// arguments are.
    /// </summary>
    [DataMember(Name = "kind", EmitDefaultValue = true, IsRequired = true, Order = 0)]
    public static Change.ChangeKind Kind => Move;

    private readonly int myMoveId;
    /// <summary>
    /// EmitDefaultValue is left at its default of true, so a move id of 0 is still written, unlike
    /// the text and region members.
    /// </summary>
    [DataMember(Name = "moveId", IsRequired = false, Order = 1)]
    public int MoveId => myMoveId;

    private readonly string myLeftText;
    [DataMember(Name = "leftText", EmitDefaultValue = false, IsRequired = false, Order = 2)]
    public string LeftText => myLeftText;

    private readonly string myRightText;
    [DataMember(Name = "rightText", EmitDefaultValue = false, IsRequired = false, Order = 3)]
    public string RightText => myRightText;

    private readonly IReadOnlyList<RegionInformation> myLeftRegions;
    [DataMember(Name = "leftRegions", EmitDefaultValue = false, IsRequired = false, Order = 4)]
    public IReadOnlyList<RegionInformation> LeftRegions => myLeftRegions;

    private readonly IReadOnlyList<RegionInformation> myRightRegions;
    [DataMember(Name = "rightRegions", EmitDefaultValue = false, IsRequired = false, Order = 5)]
    public IReadOnlyList<RegionInformation> RightRegions => myRightRegions;

    private Dictionary<int, Change[]> mySubChanges;
    [DataMember(Name = "edits", EmitDefaultValue = false, IsRequired = false, Order = 6)]
    public Dictionary<int, Change[]> SubChanges
    {
        get => mySubChanges;
        private set => mySubChanges = value;
    }

    public SerializedMove(int moveId, string leftText, string rightText, RegionInformation[] leftRegions,
        RegionInformation[] rightRegions, Dictionary<int, Change[]> subChanges)
    {
        myMoveId = moveId;
        myLeftText = leftText;
        myRightText = rightText;

        myLeftRegions = leftRegions;
        myRightRegions = rightRegions;
        SubChanges = subChanges;
    }
}
