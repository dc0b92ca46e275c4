namespace Lornetec.Bind.Text;

/// <summary>
/// Six placement reasons, numbered zero through five with Changed first.
/// </summary>
public enum PlacementReason
{
    Changed = 0,
    Split = 1,
    Lost = 2,
    Unsupported = 3,
    Ambiguous = 4,
    Overreach = 5,
}
