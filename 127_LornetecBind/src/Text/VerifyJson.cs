using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Lornetec.Bind.Pdf.Assemble;

namespace Lornetec.Bind.Text;

/// <summary>
/// JSON form of the verification exchange: web defaults, with polymorphic hierarchies tagged by a
/// <c>kind</c> property holding the derived type's camel-cased name.
/// </summary>
public static class VerifyJson
{
    /// <summary>
    /// Write, Read, Bytes and Hash all share these options, so changing them changes every hash;
    /// hashes taken before the change will not match ones taken after.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { AddDerivedTypes } },
    };

    /// <summary>Base types and the candidates for their derived types.</summary>
    private static readonly IReadOnlyDictionary<Type, Type[]> Hierarchies = new Dictionary<Type, Type[]>
    {
        [typeof(ObjectRef)] = typeof(ObjectRef).GetNestedTypes(),
        [typeof(Criterion)] = typeof(Criterion).GetNestedTypes(),
        [typeof(EntryContent)] = typeof(EntryContent).GetNestedTypes(),
        [typeof(AssemblyNode)] = [typeof(AssemblySection), typeof(AssemblyEntry)],
    };

    public static void Write<T>(T value, Stream s) => JsonSerializer.Serialize(s, value, Options);

    /// <summary>
    /// A JSON null literal deserializes to null; it throws instead of returning it.
    /// </summary>
    public static T Read<T>(Stream s) =>
        JsonSerializer.Deserialize<T>(s, Options) ?? throw new InvalidDataException("empty " + typeof(T).Name);

    public static byte[] Bytes<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(value, Options);

    /// <summary>Lower-case hex SHA-256 of <paramref name="value"/>'s JSON.</summary>
    public static string Hash<T>(T value) => Convert.ToHexStringLower(SHA256.HashData(Bytes(value)));

    private static void AddDerivedTypes(JsonTypeInfo info)
    {
        // Types outside Hierarchies keep the default contract and get no kind property.
        if (!Hierarchies.TryGetValue(info.Type, out var candidates))
            return;
        info.PolymorphismOptions = new JsonPolymorphismOptions { TypeDiscriminatorPropertyName = "kind" };
        // GetNestedTypes can return nested types that do not derive from the base, so only
        // subclasses are registered. The tag lower-cases the first letter only: AssemblySection
        // becomes "assemblySection".
        foreach (var derived in candidates.Where(t => t.IsSubclassOf(info.Type)))
            info.PolymorphismOptions.DerivedTypes.Add(
                new JsonDerivedType(derived, char.ToLowerInvariant(derived.Name[0]) + derived.Name.Substring(1)));
    }
}
