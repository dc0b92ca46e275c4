namespace Lornetec.Utilities.NetStandard.Tuples;

/// <summary>
/// A pair held as a value (no allocation), compared and hashed by both items, e.g. as a
/// dictionary key.
/// </summary>
public readonly record struct StructTuple<T1, T2>(T1 Item1, T2 Item2);
