/*
 * Holds the declarations of an inline CSS style in two forms that are kept in step lazily: a raw
 * or generated string, and a list of key and value pairs parsed from it only when a property is
 * first read or changed. Every change marks the string stale, and StyleString rebuilds it as
 * "key:value;" pairs on its next read. Properties are appended rather than replaced, and lookups
 * take the last match, so a later duplicate overrides an earlier one. Merge works on strings alone
 * and returns an unparsed style, and equality compares the current strings, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Lornetec.Utilities.NetStandard.Extensions;
namespace Lornetec.Html.Model.Elements;
public class Style : IEquatable<Style>
{
    /// <summary>
    /// Parsed declarations in source order. Null until the first lookup or change, so a style that
    /// is only merged or compared is never parsed.
    /// </summary>
    private List<StyleProp> _properties;
    /// <summary>
    /// Raw text from FromStyleString or the last generated text; stale while _isDirty is set.
    /// </summary>
    private string _styleStringCache;
    /// <summary>
    /// Set by every change to _properties and cleared when StyleString regenerates the text.
    /// </summary>
    private bool _isDirty;

    private Style(List<StyleProp> properties, string styleStringCache, bool isDirty)
    {
        _properties = properties;
        _styleStringCache = styleStringCache;
        _isDirty = isDirty;
    }

    /// <summary>
    /// Starts with no list and no string, so the first lookup parses null into an empty list.
    /// </summary>
    internal Style() { }

    internal static Style FromStyleString(string styleString)
    {
        // The list stays null and is parsed from styleString on first use. Until a change is made,
        // StyleString returns styleString exactly as given.
        return new Style(null!, styleString, isDirty: false);
    }

    /// <summary>
    /// Before parsing, the answer comes from the raw string, so checking for a value does not force
    /// a parse; after parsing, it comes from the number of declarations.
    /// </summary>
    public bool HasValue =>
        _properties is null ? (!_isDirty && !string.IsNullOrEmpty(_styleStringCache)) : _properties.Count > 0;

    public Style Clone()
    {
        // ToList copies the declarations, so changes to the clone leave this style untouched; a
        // null list stays null.
        return new Style(_properties?.ToList()!, _styleStringCache, _isDirty);
    }

    public Style Merge(Style other)
    {
        // Reading StyleString regenerates either side's text if it has pending changes.
        var thisStyleString = StyleString;
        var otherStyleString = other.StyleString;

        var thisLength = thisStyleString?.Length ?? 0;
        var otherLength = otherStyleString?.Length ?? 0;

        // The extra character of capacity is for a separating semicolon.
        var builder = new StringBuilder(thisLength + otherLength + 1);
        builder.Append(thisStyleString);
        // A separator is added only when both sides have text and this side does not already end
        // in a semicolon, ignoring trailing whitespace. "color:red" merged with "font-weight:bold"
        // gives "color:red;font-weight:bold". Since lookups take the last match, properties from
        // other override those of this style.
        if (thisLength > 0 && otherLength > 0 && thisStyleString!.TrimEnd().LastOrDefault() != ';')
        {
            builder.Append(';');
        }

        builder.Append(otherStyleString);
        // The result has no parsed list, so it is parsed on its first lookup.
        return FromStyleString(builder.ToString());
    }

    private int IndexOf(string propertyName)
    {
        _properties ??= ParsePropertyString(_styleStringCache);
        // The last match wins, so a property added later overrides an earlier one with the same
        // key.
        return _properties.FindLastIndex(p => p.Key == propertyName);
    }

    public string? GetValue(string propertyName)
    {
        var index = IndexOf(propertyName);
        return index == -1 ? null : _properties?[index].Value;
    }

    public void AddValue(string propertyName, string value)
    {
        _properties ??= ParsePropertyString(_styleStringCache);
        // Appends without removing an existing entry for the key, so the new value overrides the
        // old one but the old one remains beneath it.
        _properties.Add(new StyleProp(propertyName, value));
        _isDirty = true;
    }

    public bool PopValue(string propertyName)
    {
        // Only the last entry with the key is removed. After AddBold is called twice, one PopBold
        // still leaves the style bold.
        var index = IndexOf(propertyName);
        if (index == -1)
        {
            return false;
        }

        _properties?.RemoveAt(index);
        _isDirty = true;
        return true;
    }

    public void AddSentinel(string name)
    {
        // Marks the style with a custom property whose name starts with a double hyphen and whose
        // value is 1, so the mark is carried in the style string.
        AddValue($"--{name}", "1");
    }

    #region Boldness

    /// <summary>
    /// Matches only the exact value "bold", so a numeric weight such as 700 does not count.
    /// </summary>
    public bool IsBold => GetValue("font-weight") == "bold";

    public void AddBold() => AddValue("font-weight", "bold");

    public bool PopBold() => PopValue("font-weight");

    #endregion

    #region Italicization

    public bool IsItalic => GetValue("font-style") == "italic";

    public void AddItalic() => AddValue("font-style", "italic");

    public bool PopItalic() => PopValue("font-style");

    #endregion

    #region Strikethrough

    /// <summary>
    /// Searches both text-decoration-line and the text-decoration shorthand for the word as a
    /// whitespace-separated token.
    /// </summary>
    public bool HasStrikethrough => HasDecoration("line-through");

    /// <summary>
    /// Underline and strike-through each append their own text-decoration-line entry rather than
    /// adding a word to an existing value; HasDecoration finds either entry.
    /// </summary>
    public void AddStrikeThrough() => AddValue("text-decoration-line", "line-through");

    public bool PopStrikeThrough() => RemoveDecoration("line-through");

    #endregion

    #region Underlining

    public bool HasUnderline => HasDecoration("underline");

    public void AddUnderline() => AddValue("text-decoration-line", "underline");

    public bool PopUnderline() => RemoveDecoration("underline");

    #endregion

    #region Text Decoration

    private static bool IsDecorationProperty(string key)
        => key == "text-decoration-line" || key == "text-decoration";

    /// <summary>
    /// Finds the last decoration property whose value contains the word, parsing the style first if
    /// needed.
    /// </summary>
    private int FindDecoration(string name)
    {
        _properties ??= ParsePropertyString(_styleStringCache);
        return _properties.FindLastIndex(p => IsDecorationProperty(p.Key) && IsDecorationValue(p.Value, name));
    }

    private bool HasDecoration(string name)
        => FindDecoration(name) != -1;

    private bool RemoveDecoration(string name)
    {
        var index = FindDecoration(name);
        if (index != -1)
        {
            var p = _properties[index];
            // Removes the word from the value: "underline line-through" without "underline" leaves
            // "line-through".
            var remaining = StripDecorationValue(p.Value, name);
            // The property is kept only if a known decoration word is left; "underline red"
            // becomes "red", so the whole entry is removed.
            if (_decorations.Any(d => IsDecorationValue(remaining, d)))
            {
                // Keep the property with the other decorations
                _properties[index] = p with { Value = remaining };
            }
            else
            {
                // Remove the entire property
                _properties.RemoveAt(index);
            }
            _isDirty = true;
        }

        // Once no decoration of any kind remains, the decoration color, style and thickness
        // entries are dropped too. This check runs even when the word was not found, so a call
        // that returns false can still remove them.
        if (!_decorations.Any(HasDecoration))
        {
            if (_properties.RemoveAll(p => _decorationSidecars.Contains(p.Key)) > 0)
            {
                _isDirty = true;
            }
        }

        return index != -1;
    }

    /// <summary>
    /// The comparison ignores case, so "Underline" matches "underline".
    /// </summary>
    private static bool IsDecorationValue(string value, string name)
        => value.Split(_whiteSpaceCharacters, StringSplitOptions.RemoveEmptyEntries)
                .Any(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Rejoins the remaining words with single spaces, collapsing any other whitespace.
    /// </summary>
    private static string StripDecorationValue(string value, string name)
        => string.Join(" ", value.Split(_whiteSpaceCharacters, StringSplitOptions.RemoveEmptyEntries)
                                 .Where(t => !string.Equals(t, name, StringComparison.OrdinalIgnoreCase)));

    #endregion

    #region Font Color

    public void AddFontColor(string color)
    {
        // Writes the color twice, once as standard CSS and once as an mso- property; PopFontColor
        // removes both.
        AddValue("color", color);
        AddValue("mso-style-textfill-fill-color", color);
    }

    public void AddFontColor(Color color)
    {
        AddFontColor(color.ToHexRgb(true));
    }

    public Color? GetFontColor()
    {
        var value = GetValue("color");
        if (value is null)
        {
            return null;
        }

        // A value that cannot be parsed as a color gives null rather than an error.
        return ColorExtensions.TryParseColor(value, out var color) ? color : null;
    }

    public bool PopFontColor(Color color)
    {
        // The non-short-circuit | makes all three removals run even after the first one succeeds.
        // The result is true if any entry was removed.
        return PopPropertyMatchingColor("color", color)
               | PopPropertyMatchingColor("mso-style-textfill-fill-color", color)
               | PopPropertyMatchingColor("text-decoration-color", color);
    }

    private bool PopPropertyMatchingColor(string name, Color color)
    {
        _properties ??= ParsePropertyString(_styleStringCache);
        // Unlike PopValue, this removes every entry with the key whose value parses to the same
        // RGB. Entries with other colors or unparseable values are left in place.
        var isDirty = _properties.RemoveAll(PredicateAssociatedWithColor) != 0;
        if (isDirty)
        {
            _isDirty = true;
        }

        return isDirty;

        bool PredicateAssociatedWithColor(StyleProp p)
            => p.Key == name && ColorExtensions.TryParseColor(p.Value, out var other) && other.IsSameRgb(color);
    }

    #endregion

    #region Font Family

    public string? GetFontFamily()
    {
        return GetValue("font-family");
    }

    public void AddFontFamily(string font)
    {
        AddValue("font-family", font);
    }

    public bool PopFontFamily()
    {
        return PopValue("font-family");
    }

    #endregion

    #region Background Color

    public Color? GetBackgroundColor()
    {
        // The background shorthand is consulted only when there is no background-color, and its
        // whole value must parse as a color.
        var value = GetValue("background-color") ?? GetValue("background");
        if (value is null)
        {
            return null;
        }

        return ColorExtensions.TryParseColor(value, out var color) ? color : null;
    }

    public void AddBackgroundColor(Color color)
    {
        AddValue("background-color", color.ToHexRgb(true));
    }

    public bool PopBackgroundColor()
    {
        // Short-circuit ||: background is removed only when no background-color entry was found.
        return PopValue("background-color") || PopValue("background");
    }

    #endregion

    #region Border Color

    public Color? GetBorderColor()
    {
        // Only the border shorthand is read, and its third token is taken as the color: "1px solid
        // #ff0000" yields that color, while "1px solid" yields null.
        var value = GetValue("border");
        if (value is null)
        {
            return null;
        }

        var components = value.Split(_whiteSpaceCharacters, StringSplitOptions.RemoveEmptyEntries);
        if (components.Length < 3)
        {
            return null;
        }

        return ColorExtensions.TryParseColor(components[2], out var color) ? color : null;
    }

    public void AddBorder(int size = 1, string style = "solid", Color? color = null)
    {
        const string name = "border";
        // With the defaults this gives "1px solid black", in the width, style, color order that
        // GetBorderColor reads.
        var value = $"{size}px {style} {color?.ToHexRgb(true) ?? "black"}";
        AddValue(name, value);
    }

    public bool PopBorder()
    {
        return PopValue("border");
    }

    #endregion

    #region Font Size

    public string? GetFontSize()
    {
        return GetValue("font-size");
    }

    public void AddFontSize(string size)
    {
        AddValue("font-size", size);
    }

    public bool PopFontSize()
    {
        return PopValue("font-size");
    }

    #endregion

    #region Top Margin

    public void AddTopMargin(string margin)
    {
        // Each margin is written as the standard property and as an mso- alternative, and the
        // matching Pop removes both.
        AddValue("margin-top", margin);
        AddValue("mso-margin-top-alt", margin);
    }

    public bool PopTopMargin()
    {
        // The alternative entry is removed either way, but only the margin-top result is returned.
        PopValue("mso-margin-top-alt");
        return PopValue("margin-top");
    }

    #endregion
    #region Bottom Margin

    public void AddBottomMargin(string margin)
    {
        AddValue("margin-bottom", margin);
        AddValue("mso-margin-bottom-alt", margin);
    }

    public bool PopBottomMargin()
    {
        PopValue("mso-margin-bottom-alt");
        return PopValue("margin-bottom");
    }

    #endregion

    #region Opacity

    /// <summary>
    /// Sets the opacity.
    /// </summary>
    /// <param name="opacity">Between 0 and 1, inclusive.</param>
    public void AddOpacity(double opacity)
    {
        // Invariant culture keeps the decimal point, so 0.5 is written as "0.5" in any locale.
        AddValue("opacity", opacity.ToString(CultureInfo.InvariantCulture));
    }

    public bool PopOpacity()
    {
        return PopValue("opacity");
    }

    #endregion

    private static List<StyleProp> ParsePropertyString(string? styleString)
    {
        return styleString is null ? new List<StyleProp>() : ParsePropertyStringCore(styleString);
    }

    private static List<StyleProp> ParsePropertyStringCore(string styleString)
    {
        var result = new List<StyleProp>();
        // Empty pieces from doubled or trailing semicolons are dropped, and each piece is trimmed.
        var split = styleString.Split(_semicolonCharacter, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (var kvp in split)
        {
            if (result.Count > 0)
            {
                // Handle edge case:  parentheses are allowed in the value side of a key value pair (e.g. URLs).  Some
                // style strings can have multiple URLs.  This handles the case where the prior result still has an
                // unclosed parenthesis and combines the current entry with it.
                var previous = result[result.Count - 1];
                // Example: "background:url(a;b)" splits into "background:url(a" and "b)". The
                // first piece has an unclosed parenthesis, so "b)" is rejoined to it, giving
                // "url(a;b)".
                if (ParenthesisBalance(previous.Value) > 0)
                {
                    var prior = result[result.Count - 1];
                    result[result.Count - 1] = previous with { Value = prior.Value + ";" + kvp };
                    continue;
                }
            }

            // Splitting at the first colon only keeps any colons inside the value; a piece with no
            // colon is dropped.
            var split2 = kvp.Split(_keyValueDelimiter, 2);
            if (split2.Length == 2)
            {
                // Keys are lowercased so that lookups by lowercase name succeed; values keep their
                // case.
                result.Add(new StyleProp(split2[0].Trim().ToLowerInvariant(), split2[1].Trim()));
            }
        }

        return result;
    }

    // Returns the balance of parentheses in the given string, positive if there are more open parentheses, negative if
    // there are more closing parentheses, zero if they are balanced.
    private static int ParenthesisBalance(string value)
    {
        var balance = 0;
        foreach (var c in value)
        {
            if (c == '(')
            {
                balance++;
            }
            else if (c == ')')
            {
                balance--;
            }
        }

        return balance;
    }

    internal string StyleString
    {
        get
        {
            // Regenerating only when dirty means a style that was parsed but never changed keeps
            // its original text, including spacing and any pieces the parser would drop.
            if (_isDirty)
            {
                _styleStringCache = GenerateStyleString();
                _isDirty = false;
            }

            return _styleStringCache;
        }
    }

    private string GenerateStyleString()
    {
        // No list, or an empty one, gives an empty string.
        if (_properties is not { Count: > 0 })
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        foreach (var prop in _properties)
        {
            prop.Deconstruct(out var key, out var val);
            // Every declaration ends with a semicolon, including the last one:
            // "font-weight:bold;color:red;".
            builder.Append(key).Append(':').Append(val).Append(';');
        }

        return builder.ToString();
    }

    public bool Equals(Style? other)
    {
        // Equality compares the current text, ignoring case. The same declarations written
        // differently, such as with or without a trailing semicolon, compare unequal.
        return string.Equals(StyleString, other?.StyleString, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object? obj)
    {
        if (obj is Style other)
        {
            return Equals(other);
        }
        else
        {
            return false;
        }
    }

    public override int GetHashCode()
    {
        // The hash ignores case, as Equals does, so two styles that compare equal hash alike.
        return StyleString is { } s ? StringComparer.OrdinalIgnoreCase.GetHashCode(s) : 0;
    }

    /// <summary>
    /// The words RemoveDecoration treats as decorations when it decides whether a property should
    /// be kept.
    /// </summary>
    private static readonly string[] _decorations = ["underline", "line-through", "overline"];
    /// <summary>
    /// Decoration detail properties that are removed once no decoration remains.
    /// </summary>
    private static readonly HashSet<string> _decorationSidecars =
    [
        "text-decoration-color",
        "text-decoration-style",
        "text-decoration-thickness",
    ];

    /// <summary>
    /// Separators used to split decoration values and border parts into words.
    /// </summary>
    private static readonly char[] _whiteSpaceCharacters = [' ', '\t', '\r', '\n', '\f'];
    private static readonly char[] _semicolonCharacter = [';'];
    private static readonly char[] _keyValueDelimiter = [':'];

    /// <summary>
    /// A value type, so an entry is changed by replacing it in the list with a copy made by a
    /// with-expression.
    /// </summary>
    private record struct StyleProp(string Key, string Value);
}
