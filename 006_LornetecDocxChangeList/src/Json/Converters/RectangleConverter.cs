/*
 * Newtonsoft.Json converter that writes a Rectangle as a two-element JSON array of its top-left
 * and bottom-right corners, and rebuilds it through Rectangle.FromCorners. Each corner is written
 * by the serializer and read with ToObject, so its form is whatever Point conversion gives, for
 * example nested pairs when points are arrays.
 */
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Docx.ChangeList.Json.Converters;

internal sealed class RectangleConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(Rectangle);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		if (value is not Rectangle rectangle)
		{
			throw new JsonException("cannot serialize object that isn't a Point");
		}

		// Corner order matters, because ReadJson takes element 0 as the top-left and element 1 as
		// the bottom-right.
		var points = new[] { rectangle.TopLeft, rectangle.BottomRight };
		serializer.Serialize(writer, points);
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

		// AssertNotNull guards against a corner element that converts to null.
		var topLeft = jArray[0].ToObject<Point>().AssertNotNull();
		var bottomRight = jArray[1].ToObject<Point>().AssertNotNull();

		return Rectangle.FromCorners(topLeft, bottomRight);
	}
}
