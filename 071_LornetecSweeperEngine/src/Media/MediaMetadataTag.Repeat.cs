/*
 * Immutable value holding one metadata key and value under three grouping levels.
 */
namespace Lornetec.Sweeper.Engine.Media;

public readonly record struct MediaMetadataTag(string GroupLevel1, string GroupLevel2, string GroupLevel3, string Key, string Value);
