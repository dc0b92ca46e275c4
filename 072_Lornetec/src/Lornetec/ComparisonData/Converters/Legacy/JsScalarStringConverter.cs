/*
 * Lets a string property read any JSON scalar. Strings pass through, numbers and booleans become
 * their text, and null, arrays or objects become null; writing emits a JSON string or null.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Converters.Legacy
{
    /// <summary>Accepts JSON strings, numbers or booleans; serializes as JSON string.</summary>
    public sealed class JsScalarStringConverter : JsonConverter<string?>
    {
        /// <summary>
        /// Set so that JSON null tokens reach Read and null values reach Write, rather than being
        /// handled by the serializer.
        /// </summary>
        public override bool HandleNull => true;

        public override string? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    return reader.GetString();
                case JsonTokenType.Number:
                    double d = reader.GetDouble();
                    // Whole finite numbers print without a fraction, so 3.0 gives "3" and 1e3
                    // gives "1000"; 2.5 falls through to round-trip formatting and gives "2.5".
                    if (d == Math.Floor(d) && !double.IsInfinity(d))
                    {
                        return ((long)d).ToString(CultureInfo.InvariantCulture);
                    }

                    return d.ToString("R", CultureInfo.InvariantCulture);
                case JsonTokenType.True:
                    return "true";
                case JsonTokenType.False:
                    return "false";
                case JsonTokenType.Null:
                    return null;
                default:
                    // Skip consumes the entire array or object, leaving the reader at the end of
                    // the value before null is returned.
                    reader.Skip();
                    return null;
            }
        }

        public override void Write(Utf8JsonWriter writer, string? value, JsonSerializerOptions options)
        {
            if (value is null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStringValue(value);
            }
        }
    }
}
