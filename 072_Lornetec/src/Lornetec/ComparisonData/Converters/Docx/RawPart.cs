/*
 * A part reference bound to JSON names, with both values kept as strings.
 */
namespace Lornetec.ComparisonData.Converters.Docx
{
	using System.Text.Json.Serialization;
	public sealed class RawPart
	{
		[JsonPropertyName("partType")]
		public string PartType { get; set; }

		[JsonPropertyName("id")]
		public string Id { get; set; }
	}
}
