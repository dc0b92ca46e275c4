/*
 * Turns any object into JSON with camel-cased property names. Float and double values go through a
 * FloatFormatJsonConverter built with 2, while enums and nullable enums go through a camel-case
 * string enum converter. Every other type keeps the converter the default resolver picks for it.
 */
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace Lornetec.Docx.ChangeList.Json;

public static class ChangeListSerializationExtensions
{
    /// <summary>
    /// A new resolver is built on each call, so contract caching does not carry over from one
    /// serialization to the next.
    /// </summary>
    public static string ToContractJson(this object data, Formatting formatting = Formatting.None) =>
        JsonConvert.SerializeObject(data,
            new JsonSerializerSettings
            {
                ContractResolver = new ComparisonDataContractResolver(),
                Formatting = formatting
            });

    public sealed class ComparisonDataContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// One instance of each converter is shared by every contract this resolver creates.
        /// </summary>
        private readonly FloatFormatJsonConverter floatConverter = new(2);
        private readonly CamelCaseStringEnumConverter enumConverter = new();

        public ComparisonDataContractResolver()
        {
            NamingStrategy = new CamelCaseNamingStrategy();
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract c = base.CreateContract(objectType);
            // Float and double are matched first, then enums. The fallback arm keeps any converter
            // the base resolver already set.
            c.Converter = objectType switch
            {
                not null when (objectType == typeof(float)) || (objectType == typeof(double)) => floatConverter,
                not null when objectType.IsEnum || objectType.IsNullableEnum() => enumConverter,
                _ => c.Converter
            };
            return c;
        }
    }
}
