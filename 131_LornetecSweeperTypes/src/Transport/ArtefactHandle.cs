using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Sweeper.Types.Transport
{
	/// <summary>
	/// Endpoint-neutral handle for a file that lives in a client-side artefact
	/// store. Wire shape is a plain JSON string.
	/// </summary>
	[JsonConverter(typeof(ArtefactHandleJsonConverter))]
	public readonly record struct ArtefactHandle(string Value)
	{
		/// <summary>
		/// None wraps the empty string; IsNone is also true for a handle whose Value is null.
		/// </summary>
		public static readonly ArtefactHandle None = new("");
		public bool IsNone => string.IsNullOrEmpty(Value);
		public override string ToString() => Value ?? "";
	}

	public sealed class ArtefactHandleJsonConverter : JsonConverter<ArtefactHandle>
	{
		public override void WriteJson(JsonWriter writer, ArtefactHandle value, JsonSerializer serializer)
		{
			// Writes null Value as "" so the wire never carries JSON null for a handle.
			writer.WriteValue(value.Value ?? "");
		}

		public override ArtefactHandle ReadJson(
			JsonReader reader,
			Type objectType,
			ArtefactHandle existingValue,
			bool hasExistingValue,
			JsonSerializer serializer)
		{
			// JSON null reads back as None, so null and "" round-trip to the same handle.
			if (reader.TokenType == JsonToken.Null)
				return ArtefactHandle.None;

			// Non-string tokens are accepted via ToString, so 42 becomes handle "42".
			return new ArtefactHandle(reader.Value?.ToString() ?? "");
		}
	}
}
