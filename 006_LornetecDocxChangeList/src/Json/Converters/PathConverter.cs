/*
 * Newtonsoft.Json converter that writes a Path as a JSON array of its points and reads such an
 * array back through Path.FromPoints. Each point goes through the serializer or ToObject, so its
 * form depends on how Point itself is converted.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Path = Lornetec.Docx.ChangeList.Models.Primitives.Path;

namespace Lornetec.Docx.ChangeList.Json.Converters;

internal sealed class PathConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Path);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		if (value is not Path path)
		{
			throw new JsonException("cannot serialize object that isn't a Point");
		}

		serializer.Serialize(writer, path.Points.ToArray());
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
		JsonSerializer serializer)
	{
		// Only an array is accepted, so a null or object token throws instead of giving a null
		// Path.
		if (reader.TokenType != JsonToken.StartArray)
		{
			throw new JsonException("Expected start of array.");
		}

		// Select is lazy, so element conversion and its null checks run only when Path.FromPoints
		// enumerates the points.
		var points = JToken.ReadFrom(reader).ToObject<JArray>().AssertNotNull()
			.Select(p => p.ToObject<Point>().AssertNotNull());

		return Path.FromPoints(points);
	}
}
