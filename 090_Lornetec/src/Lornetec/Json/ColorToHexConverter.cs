/*
 * Converts System.Drawing.Color to and from JSON strings. Writing emits hex RGB, or null for an
 * empty colour; reading passes non-empty strings to Convert, which tries hex, then colour names,
 * and throws FormatException if neither matches.
 */
#nullable enable
using System.Drawing;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.Json
{
    /// <summary>
    /// A json converter for <see cref="System.Drawing.Color"/> objects.
    /// Reading Includes native colors you can find in the <see cref="System.Drawing.Color"/> object or from an RGB hex.
    /// Writes by default as hex.
    /// </summary>
    public sealed class ColorToHexConverter : JsonConverter
    {
        /// <inheritdoc />
        public override bool CanConvert(System.Type objectType) =>
            objectType == typeof(Color);

        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value is not Color c)
            {
                writer.WriteValue(string.Empty);
                return;
            }

            // An empty Color is written as null, which ReadJson reads back as null.
            if (c.IsEmpty)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteValue(c.ToHexRgb(true));
        }

        /// <inheritdoc />
        public override object? ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Non-string tokens, JSON null included, read as null.
            if (reader.TokenType != JsonToken.String)
                return null;

            string? s = reader.Value as string;
            if (!string.IsNullOrEmpty(s))
                return Convert(s!);

            return null;
        }

        private static Color Convert(string s)
        {
            if (ColorExtensions.TryParseHexRgb(s, out Color c))
                return c;

            // A string starting with # that failed hex parsing is rejected here rather than looked
            // up as a name.
            if (s.StartsWith("#", System.StringComparison.Ordinal))
                throw new System.FormatException($"Unsupported hex colour '{s}'");

            // LightGrey is mapped to the LightGray name so that spelling also resolves.
            var item = System.Drawing.Color.FromName(
                string.Equals(s, "LightGrey", System.StringComparison.OrdinalIgnoreCase)
                    ? nameof(System.Drawing.Color.LightGray)
                    : s);

            // For an unrecognised name, FromName yields a colour whose ARGB value is 0, so that
            // result is treated as unknown.
            if (item.ToArgb() == 0)
                throw new System.FormatException($"Unknown colour '{s}'");

            return item;
        }
    }
}
