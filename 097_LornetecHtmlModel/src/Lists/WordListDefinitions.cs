using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Model.Lists;

/// <summary>
/// Word's list definitions, read from the <c>@list</c> rules in a document's <c>&lt;style&gt;</c> blocks.
/// Each level carries the template, number format, indent and start value Word exported.
/// </summary>
public sealed partial class WordListDefinitions
{
    public const string MarkerTemplateAttribute = "data-marker-template";
    public const string MarkerColumnAttribute = "data-marker-column";
    public const string MarkerIndentAttribute = "data-marker-indent";
    public const string MarkerPositionAttribute = "data-marker-position";

    // Word's own value for a bulleted list, in <c>mso-level-number-format</c>.
    public const string Bullet = "bullet";

    // Holds a body's own copy of the list rules, read back by FromCarried.
    public const string CarriedRulesAttribute = "data-list-rules";

    public static WordListDefinitions None { get; } = new WordListDefinitions(new(), 0);

    private static readonly Dictionary<string, string> WordOrderedFormats;

    private readonly Dictionary<string, Level> _levels;

    private readonly int _highestOverride;

    public IReadOnlyCollection<Level> Levels => _levels.Values;

    /// <summary>The highest <c>lfoN</c> number found in the style blocks; 0 when there is none.</summary>
    public int HighestOverride => _highestOverride;

    /// <summary>
    /// What <see cref="MarkerTemplateAttribute"/> says of a template: <c>%n.</c> on its own names no list,
    /// so it carries nothing and comes back as null. Anything with an actual label - <c>(%n)</c>, <c>A)</c>,
    /// a bullet - is kept as it is.
    /// </summary>
    public static string? NormaliseTemplate(string? template)
        => template != null && !NumberOnlyTemplateRegex().IsMatch(template)
            ? template
            : null;

    /// <summary>
    /// Matches a template of one placeholder and a dot only, such as "%1." or "%12.", which
    /// NormaliseTemplate treats as carrying no label.
    /// </summary>
    [GeneratedRegex(@"^%\d+\.$")]
    private static partial Regex NumberOnlyTemplateRegex();

    /// <summary>The list definitions in every <c>&lt;style&gt;</c> element under <paramref name="root"/>.</summary>
    public static WordListDefinitions FromDocument(HtmlNode root)
        => From(root.Descendants("style").Select(style => style.InnerHtml));

    /// <summary>The list definitions in the style blocks of an HTML string.</summary>
    public static WordListDefinitions FromHtml(string html)
        => From(StyleBlockRegex().Matches(html).Select(block => block.Groups[1].Value));

    private static WordListDefinitions From(IEnumerable<string> blocks)
    {
        Dictionary<string, Level> definitions = new();

        int highestOverride = 0;

        foreach (string block in blocks)
        {
            string cleaned = WithoutComments(block);

            foreach (Match level in LevelDescriptionRegex().Matches(cleaned))
            {
                if (int.TryParse(level.Groups["level"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int depth))
                {
                    string list = level.Groups["id"].Value;
                    string suffix = level.Groups["override"].Value.Trim();
                    string? label = suffix.Length == 0 ? null : suffix;

                    Level? definition = ReadLevel(list, depth, level.Groups["body"].Value, label);

                    if (definition != null)
                    {
                        // Later rules for the same list, depth and override label replace earlier
                        // ones, so the last style block read wins. The key is case-insensitive.
                        definitions[key: Key(list, depth, definition.Override)] = definition;
                    }
                }
            }

            foreach (Match rule in ListOverrideRegex().Matches(cleaned))
            {
                // Any lfoN word in a block counts, including inside mso-list values in other
                // rules, not only @list definitions.
                if (int.TryParse(rule.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number))
                {
                    highestOverride = Math.Max(highestOverride, number);
                }
            }
        }

        // The shared None instance is returned only when no level and no override number were
        // found. Callers can compare against it.
        return definitions.Count == 0 && highestOverride == 0
            ? None
            : new WordListDefinitions(definitions, highestOverride);
    }

    /// <summary>
    /// The <c>@list</c> level descriptions in the HTML's style blocks, one per line; null when there are none.
    /// </summary>
    public static string? DeclaredRules(string html)
    {
        List<string> document = StyleBlockRegex().Matches(html)
            .OfType<Match>()
            .SelectMany(block => LevelDescriptionRegex().Matches(WithoutComments(block.Groups[1].Value)).OfType<Match>())
            .Select(rule => rule.Value)
            .ToList();

        return document.Count == 0 ? null : string.Join("\n", document);
    }

    /// <summary>
    /// The list rules a body carries in <see cref="CarriedRulesAttribute"/>; <see cref="None"/> when it carries none.
    /// </summary>
    public static WordListDefinitions FromCarried(IHtmlElement body)
    {
        string? rules = body.Attributes[CarriedRulesAttribute];

        return rules == null
            ? None
            : From([HtmlEntity.DeEntitize(text: rules)]);
    }

    [GeneratedRegex(@"<style[^>]*>(.*?)</style>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex StyleBlockRegex();

    /// <summary>
    /// Copies the column, indent and position of each element's list level onto it as marker attributes,
    /// leaving any such attribute already present as it is.
    /// </summary>
    public void LowerOnto(HtmlNode body)
    {
        // Nothing to copy when no level was read, even if override numbers were found.
        if (_levels.Count == 0)
        {
            return;
        }

        foreach (HtmlNode node in body.DescendantsAndSelf())
        {
            Match list = MsoListRegex().Match(node.Attributes["style"]?.Value ?? string.Empty);

            if (list.Success
                && int.TryParse(list.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out int depth)
                && _levels.TryGetValue(Key(list.Groups[1].Value, depth, null), out Level? level))
            {
                SetIfMissing(node, MarkerColumnAttribute, level.Column);
                SetIfMissing(node, MarkerIndentAttribute, level.Indent);
                SetIfMissing(node, MarkerPositionAttribute, level.Position);
            }
        }
    }

    private static void SetIfMissing(HtmlNode node, string name, string? value)
    {
        if (value != null && node.Attributes[name] == null)
        {
            node.SetAttributeValue(name, value);
        }
    }

    private WordListDefinitions(Dictionary<string, Level> levels, int highestOverride)
    {
        _levels = levels;
        _highestOverride = highestOverride;
    }

    /// <summary>One level of a Word list definition.</summary>
    public sealed record Level(
        string List,
        int Depth,
        string? Template,
        string? Format,
        string? Column,
        string? Indent,
        int Start,
        string? Position = null,
        string? Override = null,
        bool UnsupportedFormat = false)
    {
        /// <summary>Whether the level has no override and a format the exporter supports.</summary>
        public bool IsAdoptable => Override == null && !UnsupportedFormat;
    }

    private static string Key(string list, int depth, string? label)
        => $"{list.ToLowerInvariant()}|{depth.ToString(CultureInfo.InvariantCulture)}|{label?.ToLowerInvariant() ?? string.Empty}";

    /// <summary>
    /// The atomic group keeps the level digits from being split between level and override. The
    /// one-second timeout bounds matching on long style text. The body stops at the first closing
    /// brace.
    /// </summary>
    [GeneratedRegex(@"@list\s+(?<id>[^\s{:;]+)\s*:\s*level(?>(?<level>\d+)(?<override>[^{}@\r\n]*))\s*\{(?<body>[^}]*)\}", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex LevelDescriptionRegex();

    [GeneratedRegex(@"\blfo(\d+)\b", RegexOptions.IgnoreCase)]
    private static partial Regex ListOverrideRegex();

    /// <summary><c>mso-list:l0 level1 lfo3</c> in a list paragraph's style.</summary>
    [GeneratedRegex(@"mso-list:\s*([^\s;]+)\s+level(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex MsoListRegex();

    /// <summary>A negative dimension, as Word writes a hanging first line's indent.</summary>
    [GeneratedRegex(@"^\s*-\s*([\d.]+(?:pt|px|cm|mm|in|pc|pi|em))\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex NegativeIndentRegex();

    /// <summary>A dimension outright.</summary>
    [GeneratedRegex(@"^\s*([\d.]+(?:pt|px|cm|mm|in|pc|pi|em))\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex DimensionRegex();

    private static Level? ReadLevel(string list, int depth, string body, string? label)
    {
        string? template = null;
        string? format = null;
        string? indent = null;
        string? column = null;
        string? position = null;

        int start = 1;
        bool lostFormat = false;

        foreach (string declaration in body.Split(';'))
        {
            int colon = declaration.IndexOf(':');
            if (colon < 0) continue;

            string property = declaration[..colon].Trim().ToLowerInvariant();
            string value = declaration[(colon + 1)..].Trim();

            switch (property)
            {
                case "mso-level-text":
                    template = UnescapeCss(Unquote(value));
                    break;
                case "mso-level-number-format":
                    // A format the exporter doesn't write is recorded as unsupported rather than guessed.
                    lostFormat = !WordOrderedFormats.TryGetValue(value.ToLowerInvariant(), out format);
                    if (lostFormat) format = null;
                    break;
                case "mso-level-number-position":
                    // Any value other than left or right, including centre, is dropped rather than
                    // stored.
                    position = value.Trim().ToLowerInvariant() switch
                    {
                        "left" => "left",
                        "right" => "right",
                        _ => null
                    };
                    break;
                case "mso-level-tab-stop":
                    Match tab = DimensionRegex().Match(value);
                    column = tab.Success ? tab.Groups[1].Value : null;
                    break;
                case "mso-level-start-at":
                    // A start value that isn't an integer falls back to 1, Word's default, rather
                    // than failing the level.
                    start = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedStart) ? parsedStart : 1;
                    break;
                case "text-indent":
                    Match first = NegativeIndentRegex().Match(value);
                    // Only a negative indent is kept, and it is stored without its sign. For
                    // example, "-18.0pt" becomes "18.0pt". A positive or zero indent gives null.
                    indent = first.Success ? first.Groups[1].Value : null;
                    break;
            }
        }

        // A level is kept only if it holds at least one declaration worth anything. A rule body of
        // only unrelated properties yields no level.
        if (template == null && format == null && indent == null && column == null && position == null && start == 1 && !lostFormat)
        {
            return null;
        }

        return new Level(list, depth, template, format, column, indent, start, position, label, lostFormat);
    }

    /// <summary>Word wraps its style blocks' content in HTML comment markers.</summary>
    private static string WithoutComments(string value)
        => value.Replace("<!--", "").Replace("-->", "");

    /// <summary>Strips one pair of matching quotes around a value.</summary>
    private static string Unquote(string value)
    {
        string trimmed = value.Trim();

        return trimmed.Length >= 2 && (trimmed[0] is '"' or '\'') && trimmed[^1] == trimmed[0]
            ? trimmed[1..^1]
            : trimmed;
    }

    /// <summary>Quotes in <c>mso-level-text</c> are CSS escapes here; <c>\2022</c> is a bullet.</summary>
    private static string UnescapeCss(string value)
        => EscapedCharacter().Replace(value, m => m.Groups[1].Success
            ? UnescapedCodepoint(m.Groups[1].Value)
            : m.Groups[2].Value);

    /// <summary>A CSS escape's code point, from one to six hex digits.</summary>
    private static string UnescapedCodepoint(string hex)
    {
        int codepoint = int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        if (codepoint <= 0xFFFF)
        {
            // Code points up to FFFF become one char as they stand, even surrogate values, which
            // ConvertFromUtf32 would reject.
            return ((char)codepoint).ToString();
        }

        // Beyond the Unicode range, the escape is returned as written rather than throwing.
        return codepoint <= 0x10FFFF
            ? char.ConvertFromUtf32(codepoint)
            : "\\" + hex;
    }

    /// <summary>
    /// The optional whitespace after hex digits belongs to the escape, as in CSS, so "\2022 A"
    /// yields the bullet followed directly by "A".
    /// </summary>
    [GeneratedRegex(@"\\([0-9a-fA-F]{1,6})\s?|\\(.)")]
    private static partial Regex EscapedCharacter();

    static WordListDefinitions() => WordOrderedFormats = new()
    {
        ["alpha-lower"] = "a", ["alpha-upper"] = "A",
        ["roman-lower"] = "i", ["roman-upper"] = "I",
        ["decimal"] = "1", [Bullet] = Bullet
    };
}
