/*
 * Renders a JSON element as plain text: strings come back unquoted, numbers and any object or
 * array as their raw JSON text, and literals as fixed words.
 */
namespace JsonExtensions
{
    using System.Text.Json;

    internal static class JsonElementExtensions
    {
        public static string ToPlainText(this JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString() ?? string.Empty;
                case JsonValueKind.Number:
                    // Raw text keeps a number exactly as written, so 1.50 stays 1.50.
                    return element.GetRawText();
                case JsonValueKind.True:
                    return "true";
                case JsonValueKind.False:
                    return "false";
                case JsonValueKind.Null:
                    return "null";
                case JsonValueKind.Undefined:
                    return "undefined";
                default:
                    return element.GetRawText();
            }
        }
    }
}
