/*
 * Lets Json.NET deserialize a value typed as an interface by reading it as the given concrete
 * class. Writing passes the value to the serializer unchanged.
 */
namespace Lornetec.CompareTool.Configuration
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class InterfaceToConcreteConverter<TInterface, TConcrete> : JsonConverter<TInterface>
        where TInterface : class
        where TConcrete : class, TInterface, new()
    {
        public override TInterface ReadJson(JsonReader reader, Type objectType, TInterface existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null gives default(TConcrete), which is null because TConcrete is a class.
            return reader.TokenType == JsonToken.Null? default(TConcrete) : serializer.Deserialize<TConcrete>(reader);
        }

        public override void WriteJson(JsonWriter writer, TInterface value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
