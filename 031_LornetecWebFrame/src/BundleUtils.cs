/*
 * Turns C# values into JSON text for script calls. SerializeCamelCase uses one shared settings
 * object that writes camel-case property names without indentation. Stringify gives null,
 * lowercase booleans and common numbers as literals, and sends anything else, strings included,
 * through SerializeCamelCase.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.WebFrame
{
    public static class BundleUtils
    {
        private static readonly JsonSerializerSettings camelCaseSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Formatting = Formatting.None
        };

        public static string SerializeCamelCase(object value)
        {
            return JsonConvert.SerializeObject(value, camelCaseSettings);
        }

        public static string Stringify(object? value)
        {
            if (value == null)
            {
                return "null";
            }

            if (value is bool boolValue)
            {
                return boolValue ? "true" : "false";
            }

            // Invariant culture keeps a dot as the decimal separator, so 1.5 gives "1.5" under any
            // current culture. Other numeric types, such as short or byte, go to JSON
            // serialization instead.
            if (value is int || value is long || value is float || value is double || value is decimal)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null";
            }

            return SerializeCamelCase(value);
        }
    }
}
