using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Globalization;

namespace Lornetec.WebFrame.Abstractions
{
    /// <summary>
    /// Bundle codegen / script-injection helpers shared across bundle extractors.
    /// Keep these pure (no I/O) so every extractor produces identical, stable output.
    /// </summary>
    public static class BundleUtils
    {
        /// <summary>
        /// One shared settings instance keeps every serialized payload compact and camelCased, so
        /// output is stable across extractors.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new()
        {
            Formatting = Formatting.None,
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
        };

        public static string SerializeCamelCase(object value) =>
            JsonConvert.SerializeObject(value, Settings);

        /// <summary>
        /// JSON-escaped representation of a value for safe inlining into a scripting language.
        /// Strings fall through to the camelCase JSON branch so embedded quotes, backslashes, and
        /// new-lines never break out of the literal. Bools/numbers use a plain <see cref="Convert"/>.
        /// </summary>
        public static string Stringify(object value)
        {
            // Numbers use the invariant culture so 1.5 is written as 1.5, never 1,5, which would
            // not parse as a script literal.
            return value switch
            {
                null => "null",
                bool b => b ? "true" : "false",
                int or long or float or double or decimal => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "null",
                _ => SerializeCamelCase(value),
            };
        }
    }
}
