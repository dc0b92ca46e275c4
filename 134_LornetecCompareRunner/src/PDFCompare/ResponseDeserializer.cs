/*
 * Turns a raw JSON response string into the concrete ResponseBase subtype named by its TypeLabel
 * property. The label-to-type map is built on first use from the types in the message assembly
 * that are assignable to ResponseBase, keyed by simple type name. The string is read twice: once
 * as a JObject to get the label, then deserialized directly into the resolved type. Parse errors,
 * missing or unknown labels and null results are reported as ResponseDeserializationException.
 */
using Lornetec.DesktopCommunicationUtils.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lornetec.CompareRunner.Messages;

namespace Lornetec.CompareRunner.PDFCompare
{
    public static class ResponseDeserializer
    {
        /// <summary>
        /// Null until Dict is first read. There is no lock, so concurrent first reads may each
        /// build and store their own map.
        /// </summary>
        private static Dictionary<string, Type> _Dict;
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings { };

        private static Dictionary<string, Type> Dict
        {
            get
            {
                var dict = _Dict;

                if (dict == null)
                {
                    var assembly = MessageAssembly;
                    // ToDictionary throws if two matching types share a simple name; ResponseBase
                    // itself is included, since IsAssignableFrom is true for the type itself.
                    dict = _Dict = assembly.DefinedTypes
                        .Select(typeInfo => typeInfo.AsType())
                        .Where(type => MessageType.IsAssignableFrom(type))
                        .ToDictionary(type => type.Name);
                }

                return dict;
            }
        }

        private static Type MessageType => typeof(ResponseBase);

        /// <summary>
        /// Response types are looked up only in the assembly that holds ExceptionResponse; types
        /// defined elsewhere count as unknown labels.
        /// </summary>
        private static Assembly MessageAssembly => typeof(ExceptionResponse).Assembly;

        public static ResponseBase ToResponseBase(string raw)
        {
            var rootObject = ParseObject(raw);

            // A missing property gives null here; for example, {"TypeLabel":"ExceptionResponse"}
            // resolves to the ExceptionResponse type.
            var typeLabel = rootObject["TypeLabel"]?.Value<string>();

            if (typeLabel is null)
                throw new ResponseDeserializationException("raw response is missing type label");

            if (!Dict.TryGetValue(typeLabel, out var type))
                throw new ResponseDeserializationException("Could not find response type: " + typeLabel);

            // Deserializes the original string again, with default settings, straight into the
            // resolved type.
            var result = JsonConvert.DeserializeObject(raw, type, JsonSerializerSettings);

            if (result == null)
                throw new ResponseDeserializationException("Could not deserialize message of type: " + typeLabel);

            return (ResponseBase)result;
        }

        private static JObject ParseObject(string raw)
        {
            try
            {
                return JObject.Parse(raw);
            }
            catch (JsonReaderException ex)
            {
                throw new ResponseDeserializationException("Error deserializing the compare message", ex);
            }
        }
    }

    [Serializable()]
    public class ResponseDeserializationException : Exception
    {
        public ResponseDeserializationException() { }

        public ResponseDeserializationException(string message)
            : base(message) { }

        public ResponseDeserializationException(string message, Exception innerException)
            : base(message, innerException) { }
    }
}
