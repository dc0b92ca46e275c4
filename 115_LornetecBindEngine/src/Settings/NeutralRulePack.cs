/*
 * Builds a user rule pack as a JSON object by parsing a fixed skeleton and then overwriting parts
 * of it. Paper size comes from the caller's values if given, otherwise from the region. Numbering
 * is layered twice through the shared rule-pack merge: first the default style, then the user's
 * own numbering choice, so the user's keys win. Sections, cover and contents toggles, and a
 * document template are written only when supplied, so null values keep the skeleton defaults.
 */
namespace Lornetec.Bind.Engine.Settings;

using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Engine.Operations.Kinds;
using Lornetec.Bind.Types;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The neutral Standard rule pack, filled in from the user's region and template
/// choices.
/// </summary>
internal static class NeutralRulePack
{
    public const string Id = "neutral";
    public const string Name = "Standard";

    /// <summary>
    /// The neutral pack. Null <paramref name="values"/>
    /// members keep the skeleton defaults.
    /// </summary>
    public static JsonObject Of(string region, NumberingStyleDto defaultStyle, RulePackCreateValues? values)
    {
        // The skeleton is parsed anew on every call, so each returned object is independent and
        // later edits to one pack never leak into another.
        JsonObject a = JsonNode.Parse("""
        {
          "id": "", "name": "", "version": "1", "source": "user",
          "changePolicy": {
            "numbering": "pageNumbers", "numberingScope": "bundle", "numberingStart": "afterFrontMatter",
            "continuations": "continue", "additions": "end", "removals": "strikeOut", "replacement": "forbidden",
            "renumberOnContinuation": false, "outputs": ["changesOnly"], "noteRequired": false
          },
          "identifierSeries": [],
          "stamps": [
            {
              "id": "{page}", "content": "{page}", "appliesTo": "everyPage", "includeFrontMatter": false, "edge": "bottom",
              "alignment": "right", "marginPt": 20, "font": "helvetica", "fontSizePt": 9, "bold": false, "boxed": false,
              "whenCoveringContent": "shrinkPage"
            }
          ],
          "paper": { "size": "A4", "fitStandardPages": true },
          "templates": {
            "index": {
              "enabled": true, "layout": "builtIn:index-table@3",
              "columns": [
                { "column": "tab", "shown": true }, { "column": "title", "shown": true },
                { "column": "date", "shown": true }, { "column": "pages", "shown": true }
              ],
              "dateFormat": "long", "groupBySection": true, "struckOut": "lineThrough"
            },
            "cover": {
              "layout": "builtIn:cover@2", "enabled": true,
              "fields": [
                { "field": "court" }, { "field": "caseNumber" }, { "field": "parties" }, { "field": "bundleTitle" },
                { "field": "hearing" }, { "field": "preparedBy" }
              ],
              "crest": false
            },
            "labels": {
              "indexHeading": "INDEX",
              "columns": {
                "tab": "Tab", "title": "Document", "date": "Date", "pages": "Page", "identifier": "Exhibit", "note": "Note",
                "mainPage": "Main bundle"
              },
              "between": "BETWEEN:", "partiesJoiner": "and", "preparedBy": "Prepared by", "struckOut": "Struck out",
              "pageRangeSeparator": "–", "slipSheet": "DOCUMENT WITHHELD", "placeholder": "To follow",
              "removed": {
                "byDirection": "Removed by direction of the court", "superseded": "Superseded: see p. {page}", "withdrawn": "Withdrawn"
              },
              "withdrawn": "Withdrawn", "pointer": "See page {page}"
            },
            "placeholderPointer": false, "font": "times", "headingSizePt": 14, "bodySizePt": 11
          },
          "ocrTextLayer": "embed"
        }
        """)!
        .AsObject();

        // An explicit paper choice takes precedence over the region default, and either one is
        // serialized through ToNode rather than stored as a raw string.
        a["paper"]!["size"] = ToNode(values?.Paper ?? RegionPaper(region));

        if (defaultStyle is not null)
        {
            // ApplyNumbering hands back the merged object, so the result is reassigned to a; each
            // later step then writes into the merged pack.
            a = ApplyNumbering(a, defaultStyle);
        }

        if (values?.Numbering is { } numbering)
        {
            // The user's numbering fields are wrapped in a user-sourced style with blank id and
            // name so they take the same patch path as the default style. Because this runs after
            // the default style, its keys override it.
            a = ApplyNumbering(a, new NumberingStyleDto { Id = "", Name = "", Source = RulePackSource.User, Mode = numbering.Mode, NumberingScope = numbering.NumberingScope, NumberingStart = numbering.NumberingStart, PageStamp = numbering.PageStamp, BatesDigits = numbering.BatesDigits, SectionNumbers = numbering.SectionNumbers, SectionSeparator = numbering.SectionSeparator });
        }

        // An empty section list is treated like null, so no "sections" key is added; the skeleton
        // has none of its own.
        if (values?.Sections is { Count: > 0 } sections)
        {
            // Titles such as "Pleadings" and "Orders" become ids s-1 and s-2, in list order.
            a["sections"] = new JsonArray(sections
            .Select(SectionNode)
            .ToArray());
        }

        if (values?.Cover is { } cover)
        {
            // Only the enabled flag changes; the cover layout and fields keep their skeleton
            // values.
            a["templates"]!["cover"]!["enabled"] = cover;
        }

        if (values?.Contents is { } contents)
        {
            // The contents toggle drives the index template's enabled flag, leaving its columns
            // and layout as they are.
            a["templates"]!["index"]!["enabled"] = contents;
        }

        if (values?.Document is { } document)
        {
            // The skeleton has no document template, so this adds a new key instead of overwriting
            // one.
            a["templates"]!["document"] = ToNode(document);
        }

        return a;
    }

    /// <summary>Region defaults: US → letter, CA → letter, else A4.</summary>
    private static PaperPolicySize RegionPaper(string a)
    {
        // Only the last hyphen-separated part counts: "en-US" gives "US" and so Letter, "fr-CA"
        // gives Letter, and "en-GB" gives A4. A value with no hyphen, such as "us", is compared
        // whole after upper-casing.
        string[] b = a.Split('-');
        string c = b[^1].ToUpperInvariant();

        if (!(c == "US" || c == "CA"))
        {
            return PaperPolicySize.A4;
        }

        return PaperPolicySize.Letter;
    }

    /// <summary>Merge just the numbering keys of a numbering-style value into the pack.</summary>
    private static JsonObject ApplyNumbering(JsonObject a, NumberingStyleDto b)
    {
        return CustomiseRulePack.Merge(a, NumberingStylePatch.For(a, b)).AsObject();
    }

    /// <summary>A section title → its section object: a one-based id and the title.</summary>
    private static JsonNode SectionNode(string title, int i)
    {
        // Select passes a zero-based index, so one is added to make the ids one-based.
        return new JsonObject
        {
            ["id"] = $"s-{i + 1}",
            ["title"] = title
        };
    }

    /// <summary>Values crossing into the editing JSON go through the shared serializer options.</summary>
    private static JsonNode ToNode<T>(T value)
    {
        // Serializing with BindJson.Options keeps these values in the same JSON shape as the rest
        // of the pack.
        return JsonSerializer.SerializeToNode(value, BindJson.Options)!;
    }
}
