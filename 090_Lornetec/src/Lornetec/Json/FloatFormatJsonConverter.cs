/*
 * Writes double and float values to JSON rounded to a fixed count of decimal places; it is
 * write-only, as CanRead is false.
 */
using System;
using Newtonsoft.Json;

namespace Lornetec.Json;

/// <summary>
/// A converter to control the number of digits after the fraction mark.
/// </summary>
public class FloatFormatJsonConverter : JsonConverter
{
    private readonly int decimalPlaces;

    /// <summary>
    /// Creates a new FloatFormatJsonConverter
    /// </summary>
    public FloatFormatJsonConverter(int decimalPlaces)
    {
        // Rejecting negatives here makes the error surface at construction, before any value is
        // written.
        if (decimalPlaces < 0)
            throw new ArgumentException("Argument [decimalPlaces] must be non-negative");
        this.decimalPlaces = decimalPlaces;
    }
    
    /// <inheritdoc />
    public override bool CanConvert(Type objectType) =>
        objectType == typeof(double) || objectType == typeof(float);

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        switch (value)
        {
            case double:
            {
                var double_value = (double)value;
                // Math.Round rounds midpoints to even, so with 2 places 0.125 becomes 0.12. It
                // throws for more than 15 places.
                var rounded = Math.Round(double_value, decimalPlaces);
                writer.WriteValue(rounded);
                return;
            }
            case float:
            {
                var float_value = (float)value;
                // The float is widened to double, so both the rounding and the written value are
                // double.
                var rounded = Math.Round(float_value, decimalPlaces);
                writer.WriteValue(rounded);
                return;
            }
            default:
                // A null value also lands here and throws.
                throw new ArgumentException("Input value of FloatFormatConverter is apparently of wrong type. Only float and double are supported");
        }
    }

    /// <inheritdoc />
    public override bool CanRead => false;

    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
