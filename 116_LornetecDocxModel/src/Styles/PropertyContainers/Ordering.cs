/*
 * Assigns each registered type a zero-based index in the order it was added, for later lookup by
 * type or by a value's runtime type. Types can be added only until the first read, which freezes
 * the indexes into a FrozenDictionary and drops the mutable dictionary.
 */
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using System.Collections.Frozen;
using System.Diagnostics.CodeAnalysis;

internal class Ordering : IEnumerable<KeyValuePair<Type, int>>
{
    private readonly Lazy<FrozenDictionary<Type, int>> FrozenIndexOf;
    private Dictionary<Type, int>? IndexOfField;

    public Ordering()
    {
        IndexOfField = [];
        FrozenIndexOf = new(() =>
        {
            var result = IndexOfField.ToFrozenDictionary();
            IndexOfField = null;
            return result;
        });
    }

    private FrozenDictionary<Type, int> IndexOf => FrozenIndexOf.Value;

    public void Add(Type type)
    {
        if (FrozenIndexOf.IsValueCreated)
        {
            throw new InvalidOperationException(
                "Cannot mutate a frozen ordering.");
        }

        // The index is the count before adding, so the first type gets 0 and the second gets 1.
        // Adding the same type twice throws ArgumentException from Dictionary.Add.
        IndexOfField.Add(type, IndexOfField.Count);
    }

    public bool Contains<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] T>(T value)
    {
        return IndexOf.ContainsKey(value.GetType());
    }

    public int Of<T>() => IndexOf[typeof(T)];

    public int Of<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TValue>(TValue value) =>
        IndexOf[value.GetType()];

    public int Of(Type type) => IndexOf[type];

    /// <inheritdoc />
    public IEnumerator<KeyValuePair<Type, int>> GetEnumerator()
    {
        return IndexOf.GetEnumerator();
    }

    /// <inheritdoc />
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
