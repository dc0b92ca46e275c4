/*
 * Comparison kinds, with EnumMember values setting each one's serialized text name.
 */
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging.Messages
{
	public enum ComparisonType
	{
		[EnumMember(Value = "side_by_side")]
		SideBySide = 0,

		[EnumMember(Value = "redline")]
		Redline = 1,

		[EnumMember(Value = "text")]
		Text = 2
	}
}
