/*
 * Newtonsoft.Json converter that stores a Point as a two-element JSON array holding X then Y, and
 * rebuilds a Point only from that exact shape. ReadJson requires the reader to be on an array
 * start, loads the whole array, and rejects any other length.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Docx.ChangeList.Json.Converters;

internal sealed class PointConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Point);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		if (value is not Point point)
		{
			throw new JsonException("cannot serialize object that isn't a Point");
		}

		// A point at X 3.5 and Y -2 is written as the array 3.5, -2, in that order.
		var doubles = new[] { point.X, point.Y };
		serializer.Serialize(writer, doubles);
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
		JsonSerializer serializer)
	{
		if (reader.TokenType != JsonToken.StartArray)
		{
			throw new JsonException("Expected start of array.");
		}

		var jArray = JToken.ReadFrom(reader).ToObject<JArray>().AssertNotNull();
		if (jArray.Count != 2)
		{
			throw new JsonException("expected an array of length 2");
		}

		// Elements are read by position, index 0 as X and index 1 as Y, matching the order
		// WriteJson uses.
		var x = jArray[0].ToObject<double>();
		var y = jArray[1].ToObject<double>();

		return new Point(x, y);
	}
}
