using Orleans;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// "Surrogate" values are what are serialized in place of the actual (final) type serialized,
/// and is how you enable arbitrary container types to be serialized.
/// The JsonSurrogate class is a surrogate that can be used with Newtonsoft.Json.
/// See the <see cref="JsonConverterBase{T}"/> class for more information.
/// </summary>
/// <typeparam name="T">The (final) type being serialized.</typeparam>
[GenerateSerializer]
public struct JsonSurrogate<T>
{
    /// <summary>
    /// The single serialized field; its Id must stay the same so both ends read the same slot.
    /// </summary>
    [Id(0)]
    public string Json { get; set; }
}
