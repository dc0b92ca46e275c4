/*
 * Comparison output modes, written to JSON as strings using the EnumMember values as their names.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.CompareMessaging.Messages
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum ComparisonOutputMode
	{
		[EnumMember(Value = "standard")]
		Standard = 0,

		[EnumMember(Value = "redline_md")]
		RedlineMarkdown = 1,
	}
}
