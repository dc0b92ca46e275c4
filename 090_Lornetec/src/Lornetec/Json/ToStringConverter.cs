namespace Lornetec.Json;

using System.Reflection;
using Newtonsoft.Json;

/// <summary>
/// A <see cref="JsonConverter{T}"/> that writes a value as its <see cref="object.ToString"/> text and reads it back
/// through the type's constructor that takes that one string.
/// </summary>
public class ToStringConverter<T> : JsonConverter<T>
{
    private static readonly ConstructorInfo? StringConstructor = typeof(T).GetConstructor(
        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, T? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteValue(value.ToString());
    }

    /// <inheritdoc />
    public override T? ReadJson(JsonReader reader, Type objectType, T? existingValue, bool hasExistingValue,
        JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return default;
        }

        var text = Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
        if (StringConstructor is null)
        {
            throw new JsonSerializationException($"{typeof(T)} has no constructor taking a string");
        }

        return (T)StringConstructor.Invoke(new object?[] { text });
    }
}
