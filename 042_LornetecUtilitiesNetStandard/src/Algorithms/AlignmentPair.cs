namespace Lornetec.Utilities.NetStandard.Algorithms;

/// <summary>
/// One step of an alignment between two lists: both indices for a match, only Left for an item
/// removed from the left list, only Right for an item added in the right list.
/// </summary>
public sealed record AlignmentPair(int? Left, int? Right);
