using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Lornetec.Json;

/// <summary>
/// Methods to facilitate serializing and deserializing JSON backed objects
/// These are useful for interacting with JSON data
/// </summary>
public static class JsonExtensions
{
    /// <summary>
    /// Should be used for deserialization of known POCO types
    /// </summary>
    public static T FromJson<T>(this string json)
    {
        using var sr = new StringReader(json);
        using var jtr = new JsonTextReader(sr);
        var serialiser = new JsonSerializer();
        // A default serializer is used, so global JsonConvert.DefaultSettings and converters are
        // not applied here.
        var deserialized = serialiser.Deserialize<T>(jtr);

        // A JSON literal null, or empty input, gives a default value, which is reported as
        // failure. For value types this check never fails.
        if (deserialized != null)
            return deserialized;

        throw new SerializationException(string.Format("could not deserialize {0}", typeof(T).ToString()));
    }

    /// <summary>
    /// Deserialize <paramref name="data"/>, a JSON blob, into an instance of T.
    /// </summary>
    public static T FromJson<T>(this byte[] data) where T : class
    {
        // The bytes are read as UTF-8, and a leading byte order mark is detected by StreamReader.
        using (var mem = new MemoryStream(data))
        using (var sr = new StreamReader(mem, Encoding.UTF8))
            if (new JsonSerializer().Deserialize(sr, typeof(T)) is T deserialized)
                return deserialized;

        // Any result that is not a T, including null, ends here as a SerializationException.
        throw new SerializationException(string.Format("could not deserialize {0}", typeof(T).ToString()));
    }

    /// <summary>
    /// Serializes a given object o as JSON.
    /// </summary>
    public static string ToJson(this object o) => JsonConvert.SerializeObject(o);

    /// <summary>
    /// Serialize the given object as JSON.
    /// This method is expecting only floats and doubles to be present as Json Register, thus limiting the decimal point accuracy to 2
    /// </summary>
    public static string ToJsonWithDefaultDecimalPlacesLimit(this object o)
    {
        // Every double and float in the object graph is rounded to 2 places, e.g. 3.14159 is
        // written as 3.14.
        return o.ToJson(new FloatFormatJsonConverter(decimalPlaces: 2));
    }

    /// <summary>
    /// Serialize the given object as JSON, using the given converter.
    /// </summary>
    private static string ToJson(this object o, JsonConverter converter)
        => JsonConvert.SerializeObject(o, converter);

    /// <summary>
    /// Serializes the object o as JSON, using the supplied serialization settings.
    /// </summary>
    public static string ToJson(this object o, JsonSerializerSettings jss) => JsonConvert.SerializeObject(o, jss);

    /// <summary>
    /// Serializes the object serialising floats and doubles with 2 decimal places
    /// and gives a nicely formatted output
    /// </summary>
    public static string ToPrettyJson(this object o)
    {
        // The compact text is produced first and then re-indented token by token. The output keeps
        // the rounding.
        using var textReader = new StringReader(o.ToJsonWithDefaultDecimalPlacesLimit());
        using var stringWriter = new StringWriter();
        // With date parsing off, date strings are copied as written instead of being re-parsed and
        // re-formatted.
        using var jsonReader = new JsonTextReader(textReader) { DateParseHandling = DateParseHandling.None };
        // Each level is indented by one tab.
        using var jsonTextWriter = new JsonTextWriter(stringWriter)
        {
            Formatting = Formatting.Indented,
            Indentation = 1,
            IndentChar = '\t'
        };
        // WriteToken copies the whole document from the reader's start, not just one token.
        jsonTextWriter.WriteToken(jsonReader);
        return stringWriter.ToString();
    }
}
