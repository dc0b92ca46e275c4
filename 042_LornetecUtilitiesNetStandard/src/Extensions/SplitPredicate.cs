namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Decides whether a new group starts at <paramref name="current"/>, given the item before it.
/// </summary>
public delegate bool SplitPredicate<in T>(T previous, T current);
