/*
 * Requests deserialize in two passes. The attached converter loads incoming JSON into a bare
 * JObject, and LabelFromJObject reads its TypeLabel. After the caller picks the concrete Type,
 * FromJObject deserializes again under SpecifiedSubclassConversion, so that type's own contract
 * fills the record.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Orleans;

namespace Lornetec.DesktopCommunicationUtils.Messages
{
    public class RequestBaseJsonConverter : JsonConverter
    {
        /// <summary>
        /// These settings' resolver removes this converter from concrete request types, so
        /// FromJObject does not re-enter ReadJson.
        /// </summary>
        public static readonly JsonSerializerSettings SpecifiedSubclassConversion = new JsonSerializerSettings() { ContractResolver = new BaseSpecifiedConcreteClassConverter() };
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(RequestBase);
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            return JObject.Load(reader);
        }

        /// <summary>
        /// With CanWrite false, the serializer writes requests by their default contract and does
        /// not call WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Writing is not supported by this converter.");
        }
    }

    [Serializable]
    [DataContract]
    [GenerateSerializer]
    [JsonConverter(typeof(RequestBaseJsonConverter))]
    public record RequestBase(ContextId ContextId)
    {
        /// <summary>
        /// The field initializer sets this once per new instance; a with-expression copy keeps the
        /// same Id.
        /// </summary>
        [DataMember, Orleans.Id(1)]
        public string Id = GuidExtensions.Identifier(5);

        [DataMember]
        [Orleans.Id(0)]
        public ContextId ContextId { get; init; } = ContextId;
        
        [DataMember]
        public string TypeLabel => GetType().Name;
        
        /// <summary>
        /// Throws if type does not derive from RequestBase or if deserialization yields null; jo is
        /// turned back into text before parsing.
        /// </summary>
        public static RequestBase FromJObject(JObject jo, Type type)
            => typeof(RequestBase).IsAssignableFrom(type) ? (RequestBase)Convert.ChangeType(JsonConvert.DeserializeObject(jo.ToString(), type, RequestBaseJsonConverter.SpecifiedSubclassConversion) ?? throw new InvalidOperationException("Failed to deserialize " + type.Name), type, CultureInfo.InvariantCulture) : throw new InvalidOperationException("Type used here must be a child type of RequestBase");
        public static string LabelFromJObject(JObject jo) => jo["TypeLabel"]?.Value<string>() ?? throw new InvalidOperationException("JObject missing TypeLabel property");
    }
}
