using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using System.Linq;

namespace Lornetec.Json;

/// <summary>
/// A JSON converter that serializes and deserializes records
/// implemented as a positional constructor and properties
/// into and from a JSON array instead of an object.
/// </summary>
/// <remarks>
/// Only tested for a few simple cases and may not work well
/// if used with more complicated records.
/// </remarks>
public sealed class RecordArrayConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(Type objectType)
        => true;
    
    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        // A null value is written as JSON null, not as an empty array.
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        Type type = value.GetType();
        // The constructor with the most parameters sets the order of the array elements.
        ConstructorInfo ctor = GetPrimaryConstructor(type);

        ParameterInfo[] parameters = ctor.GetParameters();

        writer.WriteStartArray();

        // Assume the order of parameters matches the order properties were declared.
        foreach (ParameterInfo param in parameters)
        {
            // Properties are matched by parameter name without regard to case. A parameter with no
            // matching property writes null in its slot, so positions stay aligned.
            PropertyInfo? prop = type.GetProperty(
                param.Name!,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);

            object? propValue = prop?.GetValue(value);
            serializer.Serialize(writer, propValue);
        }

        writer.WriteEndArray();
    }
    
    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // null! is returned so the serializer stores null even though the signature is
        // non-nullable.
        if (reader.TokenType == JsonToken.Null)
            return null!;
        
        if (reader.TokenType != JsonToken.StartArray)
            throw new JsonException("Expected JSON array when deserializing record with RecordArrayConverter");

        // The whole array is loaded first, so the reader ends up past the closing bracket.
        JArray array = JArray.Load(reader);
        ConstructorInfo ctor = GetPrimaryConstructor(objectType);
        ParameterInfo[] parameters = ctor.GetParameters();

        // Shorter arrays are allowed, but longer ones are not, because extra elements would have
        // no parameter.
        if (array.Count > parameters.Length)
            throw new JsonException("Too many elements in JSON array for target record constructor");

        object?[] args = new object?[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // Missing trailing elements take the parameter's declared default, or else the type's
            // default value.
            if (i < array.Count)
            {
                Type paramType = parameters[i].ParameterType;
                // Each element is converted with the same serializer, so its converters and
                // settings apply to nested values.
                args[i] = array[i].ToObject(paramType, serializer);
            }
            else
            {
                args[i] = parameters[i].HasDefaultValue
                    ? parameters[i].DefaultValue
                    : GetDefaultValue(parameters[i].ParameterType);
            }
        }

        return ctor.Invoke(args)!;
    }

    /// <summary>
    /// Only public constructors are considered.
    /// </summary>
    private static ConstructorInfo GetPrimaryConstructor(Type type)
    {
        ConstructorInfo[] ctors = type.GetConstructors();
        if (ctors.Length == 0)
            throw new JsonException("No public constructor found for type " + type.FullName);

        // Choose the constructor with the greatest number of parameters.
        if (ctors.Length == 1)
            return ctors[0];
        
        // If several constructors share the largest parameter count, First picks whichever
        // reflection lists first.
        return ctors.OrderByDescending(c => c.GetParameters().Length).First();
    }

    private static object? GetDefaultValue(Type type)
    {
        // Value types get a zeroed instance, e.g. 0 for int. Reference types get null.
        if (type.IsValueType)
            return Activator.CreateInstance(type);
        return null;
    }
}
