namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>The smallest value, or <paramref name="defaultValue"/> for an empty sequence.</summary>
    public static T MinOrDefault<T>(this IEnumerable<T> enumerable, T defaultValue) where T : struct, IComparable<T> =>
        enumerable.MinOrDefault() ?? defaultValue;

    /// <summary>Lets <c>foreach (var (value, index) in items.Indexed())</c> take the pair apart.</summary>
    public static void Deconstruct<T>(this IndexedValue<T> indexed, out T value, out int index)
    {
        value = indexed.Value;
        index = indexed.Index;
    }
}
