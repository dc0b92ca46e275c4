/*
 * Converts raw spreadsheet comparison data into a JSON object with fixed sections (document
 * tokens, comparison operations, move, comment and formula details), each a set of named arrays.
 * Convert starts from an all-empty skeleton and then fills in the markup scheme, the tokens, the
 * operations and the formulas, in that order. Only the "inline" arrays are filled; the others stay
 * empty. Tokens are indexed by id before operations are converted, so each operation's contentKey
 * can be built from its token's sheet and canonical address. Serialize writes the finished object
 * as compact JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Lornetec.ComparisonData.Converters.Ideal;

namespace Lornetec.ComparisonData.Converters.Xlsx;

public static class XlsxDataConverter
{
    /// <summary>
    /// Each stage can return early: a null input gives the bare skeleton, and missing tokens or
    /// operations give the skeleton plus at most the markup scheme.
    /// </summary>
    public static JsonObject Convert(RawXlsxData rawData)
    {
        // The skeleton is built first so every return path yields the same top-level shape, with
        // every array present even when empty.
        var idealData = EmptyIdealComparisonData();
        if (rawData is null)
        {
            return idealData;
        }

        // 1. Inline Markup Scheme
        if (rawData.InlineMarkupScheme != null)
        {
            idealData["inlineMarkupScheme"] = ConvertMarkupScheme(rawData.InlineMarkupScheme);
        }

        // Tokens and operations are needed together, because operation keys are looked up in the
        // token index; formulas are not reached unless both are present.
        if (rawData.DocumentTokens == null || rawData.Operations == null)
        {
            return idealData;
        }

        // 2. Document Tokens
        var inlineTokens = new JsonArray();
        foreach (var t in rawData.DocumentTokens)
        {
            inlineTokens.Add(ConvertToken(t));
        }
        ((JsonObject)idealData["documentTokens"])["inline"] = inlineTokens;

        // 3. Operations
        // Pre-index tokens
        var tokenMap = IndexTokens(rawData.DocumentTokens);

        // Operations keep their input order, and each gets a contentKey from the index built just
        // above.
        var inlineOps = new JsonArray();
        foreach (var op in rawData.Operations)
        {
            var jsonOp = ConvertOperation(op);
            // An operation whose token id is empty or not in the index still gets a key, delegated
            // to the orphan case of the key builder.
            jsonOp["contentKey"] = GenerateContentKey(op, tokenMap);
            inlineOps.Add(jsonOp);
        }
        ((JsonObject)idealData["comparisonOperations"])["inline"] = inlineOps;

        // 4. Formulas
        var inlineFormulas = new JsonArray();
        // A null formula list is treated as empty, so formulaDetails.inline becomes an empty
        // array.
        var rawFormulas = rawData.Formulas ?? new List<RawXlsxFormula>();
        for (int i = 0; i < rawFormulas.Count; i++)
        {
            var f = rawFormulas[i];
            var subOps = new JsonArray();
            for (int j = 0; j < f.Content.Count; j++)
            {
                // Sub-operation ids come from the loop positions, e.g. the first sub-operation of
                // the third formula gets "formula-2-0"; they are unique only within one call.
                subOps.Add(ConvertFormulaOperation(f.Content[j], $"formula-{i}-{j}"));
            }

            var formulaObj = new JsonObject
            {
                ["id"] = $"formula-{i}",
                ["address"] = JsonSerializer.SerializeToNode(f.Address),
                ["subOperations"] = subOps
            };
            inlineFormulas.Add(formulaObj);
        }
        ((JsonObject)idealData["formulaDetails"])["inline"] = inlineFormulas;

        return idealData;
    }

    /// <summary>
    /// Lists the keys for each section explicitly; documentTokens also has "original" and
    /// "modified", while the other sections have "inline" and "sideBySide".
    /// </summary>
    private static JsonObject EmptyIdealComparisonData()
    {
        var data = new JsonObject();
        data["documentTokens"] = CreateEmptyArrayObject("original", "modified", "inline");
        data["comparisonOperations"] = CreateEmptyArrayObject("inline", "sideBySide");
        data["moveOperationDetails"] = CreateEmptyArrayObject("inline", "sideBySide");
        data["commentDetails"] = CreateEmptyArrayObject("inline", "sideBySide");
        data["formulaDetails"] = CreateEmptyArrayObject("inline", "sideBySide");
        return data;
    }

    internal static JsonObject CreateEmptyArrayObject(params string[] keys)
    {
        var data = new JsonObject();
        foreach (var key in keys)
        {
            data[key] = new JsonArray();
        }
        return data;
    }

    /// <summary>
    /// Reshapes two token kinds and passes every other token through as a plain JSON copy.
    /// </summary>
    private static JsonNode? ConvertToken(JsonElement t)
    {
        // Handle Elastic Cells
        var kind = t.TryGetProperty("kind", out var kindProp) && kindProp.ValueKind == JsonValueKind.String
            ? kindProp.GetString()
            : null;
        // Only an elastic range whose start and end name the same cell is rewritten; a range
        // spanning more cells falls through to the unchanged copy below.
        if (kind == "elastic-cell-range" && t.TryGetProperty("address", out var addr))
        {
            if (TryGetCellRange(addr, out _))
            {
                // The rewritten token keeps just the start cell as its address and gets a fixed
                // literal as contentHtml.
                return new JsonObject
                {
                    ["id"] = t.TryGetProperty("id", out var id) ? JsonSerializer.SerializeToNode(id) : null,
                    ["kind"] = "elastic-cell",
                    ["address"] = addr.TryGetProperty("start", out var start) ? JsonSerializer.SerializeToNode(start) : null,
                    ["contentHtml"] = "[DATA MISSING]"
                };
            }
        }
        // A text-meta token is renamed to text-meta-formula, and its "text" property moves to
        // "value".
        if (kind == "text-meta")
        {
            return new JsonObject
            {
                ["id"] = t.TryGetProperty("id", out var id) ? JsonSerializer.SerializeToNode(id) : null,
                ["kind"] = "text-meta-formula",
                ["value"] = t.TryGetProperty("text", out var value) ? JsonSerializer.SerializeToNode(value) : null,
            };
        }

        return JsonSerializer.SerializeToNode(t);
    }

    /// <summary>
    /// Only the id and kind are copied for every operation; the kind decides which marks and
    /// tokenId sides are added, and unknown kinds get nothing else.
    /// </summary>
    private static JsonObject ConvertOperation(RawXlsxOperation op)
    {
        var jsonOp = new JsonObject
        {
            ["id"] = op.Id,
            ["kind"] = op.Kind,
        };

        switch (op.Kind)
        {
            // A modification gets both mark arrays, while its token id sits only on the modified
            // side.
            case "modification":
                jsonOp["marks"] = new JsonObject
                {
                    ["original"] = new JsonArray(),
                    ["modified"] = new JsonArray(),
                };
                jsonOp["tokenId"] = new JsonObject
                {
                    ["modified"] = op.TokenId,
                };
                break;

            // An insertion gets only an "original" mark array, and its token id sits on the
            // modified side.
            case "insertion":
                jsonOp["marks"] = new JsonObject
                {
                    ["original"] = new JsonArray(),
                };
                jsonOp["tokenId"] = new JsonObject
                {
                    ["modified"] = op.TokenId,
                };
                break;

            // A deletion mirrors insertion: only a "modified" mark array, with the token id on the
            // original side.
            case "deletion":
                jsonOp["marks"] = new JsonObject
                {
                    ["modified"] = new JsonArray(),
                };
                jsonOp["tokenId"] = new JsonObject
                {
                    ["original"] = op.TokenId,
                };
                break;

            case "sheet-label-modification":
            case "formula-modification":
                jsonOp["tokenId"] = new JsonObject
                {
                    ["modified"] = op.TokenId,
                };
                // Raw sub-operation content is copied as-is; absent content becomes an empty
                // array, so the key is always present for these two kinds.
                jsonOp["subOperations"] = op.Content.HasValue
                    ? JsonSerializer.SerializeToNode(op.Content.Value)
                    : new JsonArray();
                break;
        }

        return jsonOp;
    }

    /// <summary>
    /// Uses the id passed in rather than any id on the element; a missing or non-string kind
    /// becomes null and adds no marks.
    /// </summary>
    private static JsonObject ConvertFormulaOperation(JsonElement op, string id)
    {
        var kind = op.TryGetProperty("kind", out var kindProp) && kindProp.ValueKind == JsonValueKind.String
            ? kindProp.GetString()
            : null;
        var jsonOp = new JsonObject
        {
            ["id"] = id,
            ["kind"] = kind,
            ["tokenId"] = op.TryGetProperty("tokenId", out var tokenId) ? JsonSerializer.SerializeToNode(tokenId) : null,
        };

        switch (kind)
        {
            // The mark layout per kind matches ConvertOperation, with "replacement" playing the
            // role of "modification".
            case "replacement":
                jsonOp["marks"] = new JsonObject
                {
                    ["original"] = new JsonArray(),
                    ["modified"] = new JsonArray(),
                };
                break;

            case "insertion":
                jsonOp["marks"] = new JsonObject
                {
                    ["original"] = new JsonArray(),
                };
                break;

            case "deletion":
                jsonOp["marks"] = new JsonObject
                {
                    ["modified"] = new JsonArray(),
                };
                break;
        }

        return jsonOp;
    }

    /// <summary>
    /// Leaves the key out entirely when the value is null, so consumers see an absent property
    /// rather than a JSON null.
    /// </summary>
    private static void AddIfNotNull(JsonObject node, string key, string? value)
    {
        if (value != null)
        {
            node[key] = value;
        }
    }

    /// <summary>
    /// Move, cell delete, insert, merge and split styles are always empty objects here; only text,
    /// changed-cell, row and column styles carry values.
    /// </summary>
    private static JsonObject ConvertMarkupScheme(RawXlsxInlineMarkupScheme scheme)
    {
        var cellModified = new JsonObject();
        AddIfNotNull(cellModified, "highlightColor", scheme.ChangedCellValueColour);

        var data = new JsonObject();
        data["textDeletion"] = ConvertTextStyle(scheme.DeletedTextStyle);
        data["textInsertion"] = ConvertTextStyle(scheme.InsertedTextStyle);
        data["textMoveFrom"] = new JsonObject();
        data["textMoveTo"] = new JsonObject();
        data["cellDelete"] = new JsonObject();
        data["cellInsert"] = new JsonObject();
        data["cellMerge"] = new JsonObject();
        data["cellSplit"] = new JsonObject();
        data["cellModified"] = cellModified;
        data["rowDeleted"] = BuildRowColourStyle(scheme.DeletedRowColour);
        data["rowInserted"] = BuildRowColourStyle(scheme.InsertedRowColour);
        data["columnDeleted"] = BuildRowColourStyle(scheme.DeletedColumnColour);
        data["columnInserted"] = BuildRowColourStyle(scheme.InsertedColumnColour);
        return data;
    }

    /// <summary>
    /// Shared by row and column styles, which both reduce to an optional highlight colour.
    /// </summary>
    internal static JsonObject BuildRowColourStyle(string? colour)
    {
        var node = new JsonObject();
        AddIfNotNull(node, "highlightColor", colour);
        return node;
    }

    /// <summary>
    /// Only the exact decoration strings "strikeThrough" and "underline" are recognised; any other
    /// value adds no decoration.
    /// </summary>
    private static JsonObject ConvertTextStyle(RawXlsxTextStyle style)
    {
        var node = new JsonObject();
        AddIfNotNull(node, "textColor", style.TextColour);
        if (style.Decoration == "strikeThrough") node["strikethrough"] = "singleLine";
        if (style.Decoration == "underline") node["underline"] = "singleLine";
        return node;
    }

    // Helpers

    private readonly struct TokenAddress
    {
        public TokenAddress(string sheetId, string addressJson)
        {
            SheetId = sheetId;
            AddressJson = addressJson;
        }

        public string SheetId { get; }

        public string AddressJson { get; }
    }

    /// <summary>
    /// Ids are keyed without quotes for string ids (t1 stays t1) and by raw text otherwise (5
    /// becomes "5"); a repeated id overwrites the earlier entry.
    /// </summary>
    private static Dictionary<string, TokenAddress> IndexTokens(List<JsonElement> tokens)
    {
        var map = new Dictionary<string, TokenAddress>();
        foreach (var t in tokens)
        {
            if (!t.TryGetProperty("id", out var idEl)) continue;
            
            var id = idEl.ValueKind == JsonValueKind.String ? idEl.GetString() : idEl.GetRawText();
            if (id is null) continue;

            // Tokens with an address are keyed by sheet and canonical address; text-only tokens
            // use an empty sheet id and their text; tokens with neither are skipped.
            if (t.TryGetProperty("address", out var addr))
            {
                var sheetId = GetSheetId(addr);
                map[id] = new TokenAddress(sheetId, CanonicalJson(addr));
            }
            else if (t.TryGetProperty("text", out var text) && text.ValueKind == JsonValueKind.String)
            {
                map[id] = new TokenAddress(string.Empty, text.GetString() ?? string.Empty);
            }
        }
        return map;
    }

    /// <summary>
    /// Succeeds only when start and end have identical raw column and row index text, e.g. both
    /// {colIndex:2,rowIndex:5}; 3 and 3.0 count as different.
    /// </summary>
    private static bool TryGetCellRange(JsonElement addr, out JsonElement range)
    {
        if (!addr.TryGetProperty("start", out var start) ||
            !addr.TryGetProperty("end", out var end))
        {
            range = default;
            return false;
        }

        if (!start.TryGetProperty("colIndex", out var startCol) ||
            !end.TryGetProperty("colIndex", out var endCol) ||
            !start.TryGetProperty("rowIndex", out var startRow) ||
            !end.TryGetProperty("rowIndex", out var endRow) ||
            startCol.GetRawText() != endCol.GetRawText() ||
            startRow.GetRawText() != endRow.GetRawText())
        {
            range = default;
            return false;
        }

        range = addr;
        return true;
    }

    /// <summary>
    /// Returns raw JSON text, so a string sheet id keeps its quotes: "s1" becomes the text "s1"
    /// with the quote marks included.
    /// </summary>
    private static string GetSheetId(JsonElement addr)
    {
        if (!addr.TryGetProperty("sheetId", out var sheetId))
        {
            return string.Empty;
        }
        return sheetId.GetRawText();
    }

    /// <summary>
    /// Produces property-order-independent text so equal addresses match as keys, e.g.
    /// {"b":1,"a":"x"} becomes {"a":"x","b":1}.
    /// </summary>
    private static string CanonicalJson(JsonElement el)
    {
        switch (el.ValueKind)
        {
            case JsonValueKind.Object:
                var keys = new List<string>();
                foreach (var p in el.EnumerateObject())
                    keys.Add(p.Name);
                // Ordinal sorting gives the same order on every machine and culture.
                keys.Sort(StringComparer.Ordinal);

                var sb = new System.Text.StringBuilder("{");
                for (int i = 0; i < keys.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(JsonSerializer.Serialize(keys[i])).Append(':')
                      .Append(CanonicalJson(el.GetProperty(keys[i])));
                }
                return sb.Append('}').ToString();

            // Array order is kept as it is, since position is meaningful there.
            case JsonValueKind.Array:
                var arrSb = new System.Text.StringBuilder("[");
                bool first = true;
                foreach (var item in el.EnumerateArray())
                {
                    if (!first) arrSb.Append(',');
                    first = false;
                    arrSb.Append(CanonicalJson(item));
                }
                return arrSb.Append(']').ToString();

            case JsonValueKind.String:
                // Strings are re-serialized, so escape differences in the input collapse to one
                // form.
                return JsonSerializer.Serialize(el.GetString());

            default:
                return el.GetRawText();
        }
    }

    /// <summary>
    /// A null kind is passed on as an empty string.
    /// </summary>
    private static string GenerateContentKey(RawXlsxOperation op, Dictionary<string, TokenAddress> tokenMap)
    {
        var kind = op.Kind ?? string.Empty;
        if (op.TokenId.Length == 0 || !tokenMap.TryGetValue(op.TokenId, out var ctx))
        {
            return ContentKeyBuilder.Orphan();
        }
        return ContentKeyBuilder.ExactAddressKey(kind, ctx.SheetId, ctx.AddressJson);
    }

    /// <summary>
    /// Named floating-point handling lets NaN and infinity values be written as named string
    /// literals instead of failing.
    /// </summary>
    public static string Serialize(JsonObject obj)
        => obj.ToJsonString(new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = false,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        });
}
