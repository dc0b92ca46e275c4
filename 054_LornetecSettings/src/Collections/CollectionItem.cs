/*
 * Immutable record pairing a JSON object item with the ItemOrigin it came from.
 */
namespace Lornetec.Settings.Collections;

using System.Text.Json.Nodes;

public sealed record class CollectionItem(ItemOrigin Origin, JsonObject Item);
