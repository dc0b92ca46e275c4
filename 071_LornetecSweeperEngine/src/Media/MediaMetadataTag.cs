/*
 * Describes one metadata tag as three group levels, a key and a value.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Sweeper.Engine.Media
{

	public readonly record struct MediaMetadataTag(string GroupLevel1, string GroupLevel2, string GroupLevel3, string Key, string Value);
}
