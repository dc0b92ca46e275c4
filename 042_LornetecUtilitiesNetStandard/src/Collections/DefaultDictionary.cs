namespace Lornetec.Utilities.NetStandard.Collections;

/// <summary>
/// A dictionary whose indexer adds a new value for a missing key instead of throwing, like
/// Python's defaultdict. Without a factory the new value is a fresh instance of TValue when it
/// has a parameterless constructor (so lists and counters start empty), else default(TValue).
/// Reading a missing key through the indexer stores the created value.
/// </summary>
public class DefaultDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>
    where TKey : notnull
{
    private readonly Func<TKey, TValue> _factory;

    public DefaultDictionary()
        : this(_ => CreateDefault())
    {
    }

    public DefaultDictionary(Func<TValue> factory)
        : this(_ => factory())
    {
    }

    public DefaultDictionary(Func<TKey, TValue> factory)
    {
        _factory = factory;
    }

    public DefaultDictionary(IEqualityComparer<TKey> comparer)
        : base(comparer)
    {
        _factory = _ => CreateDefault();
    }

    private static TValue CreateDefault()
    {
        var type = typeof(TValue);
        if (type.IsValueType || type == typeof(string) || type.IsAbstract || type.IsInterface ||
            type.GetConstructor(Type.EmptyTypes) is null)
        {
            return default!;
        }

        return Activator.CreateInstance<TValue>();
    }

    public new TValue this[TKey key]
    {
        get
        {
            if (!TryGetValue(key, out var value))
            {
                value = _factory(key);
                base[key] = value;
            }

            return value;
        }
        set => base[key] = value;
    }

    // Re-implemented so that code holding the dictionary as IDictionary gets the same behaviour.
    TValue IDictionary<TKey, TValue>.this[TKey key]
    {
        get => this[key];
        set => this[key] = value;
    }
}
