/*
 * Records an item set aside from a named list, along with its IdTaken flag.
 */
namespace Lornetec.Settings.Collections;

using System.Text.Json.Nodes;

public sealed record class SetAsideItem(string List, JsonObject Item, bool IdTaken);
