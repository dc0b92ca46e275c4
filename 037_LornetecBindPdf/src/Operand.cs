namespace Lornetec.Bind.Pdf;

/// <summary>One parsed value from a content stream</summary>
/// <remarks>
/// Offsets are into the stream the value was parsed from, so an edit can
/// replace exactly the bytes between them.
/// </remarks>
internal sealed record Operand(OperandKind Kind, int Start, int End)
{
    /// <summary>A number's value</summary>
    public double Number { get; init; }

    /// <summary>The value's text</summary>
    public string Text { get; init; } = "";

    /// <summary>
    /// Items defaults to an empty list, as Entries and KeyStarts do, so a value with no items never
    /// leaves these null.
    /// </summary>
    public IReadOnlyList<Operand> Items { get; init; } = [];

    /// <summary>A dictionary's key and value pairs, in source order</summary>
    public IReadOnlyList<KeyValuePair<string, Operand>> Entries { get; init; } = [];

    /// <summary>Where each key begins</summary>
    public IReadOnlyList<int> KeyStarts { get; init; } = [];

    /// <summary>A dictionary value by key, or null when the key is absent</summary>
    public Operand? this[string key] => Entries.FirstOrDefault(e => e.Key == key).Value;
}
