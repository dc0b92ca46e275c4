namespace Lornetec.Utilities.NetStandard.Ipc;

/// <summary>Which side of a comparison a single selected file goes to.</summary>
public enum ComparePairSide
{
    /// <summary>The original (older) document, sent as the "old" parameter.</summary>
    Left,

    /// <summary>The modified (newer) document, sent as the "new" parameter.</summary>
    Right,
}
