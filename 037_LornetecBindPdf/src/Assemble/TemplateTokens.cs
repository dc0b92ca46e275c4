using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Lornetec.Bind.Pdf.Assemble;

/// The cover uses the same generated-text token language as the body:
/// {bundleTitle}, {court}, {preparedBy}, {partyName}, {partyRole}, {date},
/// {field:Name}, {field!:Name} and {label:name}; the parties paragraph
/// repeats once per party.
internal static partial class TemplateTokens
{
    private static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    public static readonly IReadOnlySet<string> Known = new HashSet<string>(
        new[] { "bundleTitle", "caseTitle", "caseNumber", "court", "hearing", "preparedBy", "date", "partyName", "partyRole" },
        StringComparer.Ordinal);

    public const string FieldPrefix = "field:";

    public static readonly IReadOnlySet<string> Labels = new HashSet<string>(
        new[] { "between", "preparedBy" }, StringComparer.Ordinal);

    public const string LabelPrefix = "label:";

    /// Fields assigned per party; in part ids they are reported as "parties".
    public static readonly IReadOnlySet<string> PartyParts = new HashSet<string>(
        new[] { "partyName", "partyRole" }, StringComparer.Ordinal);

    public static bool IsKnown(string token)
    {
        var m = Token().Match(token);
        // The token must cover the whole string, not just a part of it.
        if (!m.Success || m.Length != token.Length) return false;
        var name = Name(m);
        if (name is null) return false;
        return m.Groups[1].Success
            ? Known.Contains(name)
            : m.Groups[4].Success
                ? Labels.Contains(m.Groups[4].Value)
                : name.Length > FieldPrefix.Length;   // field: with a name
    }

    /// Every known token's canonical name in a part: the bare tag, a
    /// field: name, field!: for the paired form, or "parties" for the
    /// repeated party fields. Label tokens are not reported.
    public static IEnumerable<string> Ids(XElement part) =>
        part.DescendantsAndSelf(W + "p")
            .SelectMany(p =>
            {
                var (text, _) = Flatten(p);
                return Token().Matches(text);
            })
            .Where(m => !m.Groups[4].Success && IsKnown(m.Value))
            .Select(m => m.Groups[2].Value == "!"
                ? "field!:" + Name(m)![FieldPrefix.Length..]
                : PartyParts.Contains(Name(m)!) ? "parties" : Name(m)!);

    /// Substitutes the values into every paragraph; a paragraph whose
    /// tokens all resolved to blank values is removed when that is safe.
    public static void Fill(XElement part, IReadOnlyDictionary<string, string> values)
    {
        // The paragraphs are listed first because removing them while walking the tree would
        // disturb the walk.
        foreach (var p in part.DescendantsAndSelf(W + "p").ToList())
            if (Substitute(p, values) && IsRunlessEmpty(p))
                p.Remove();
    }

    // A paragraph may go unless it carries section properties or a
    // drawing, picture or object, or it is the only paragraph or table
    // in its container.
    private static bool IsRunlessEmpty(XElement p)
    {
        var parent = p.Parent;
        // The part root has no parent, so it is never removed.
        if (parent is null) return false;
        if (p.Element(W + "pPr")?.Element(W + "sectPr") is not null) return false;
        return !p.Descendants().Any(e => e.Name == W + "drawing"
                                         || e.Name == W + "pict"
                                         || e.Name == W + "object")
               && parent.Elements().Count(e => e.Name == W + "p"
                                               || e.Name == W + "tbl") > 1;
    }

    /// True when the paragraph carries the repeated parties tokens.
    public static bool IsPartiesParagraph(string text) =>
        text.Contains("{partyName}", StringComparison.Ordinal);

    /// Repeat the parties paragraph once per party, with a joiner
    /// paragraph before every party but the first. Only the last
    /// paragraph of the series keeps the section properties.
    public static void RepeatParties(XElement part, IReadOnlyList<CoverParty> parties, string joiner)
    {
        // Listed first for the same reason, since ReplaceWith changes the tree.
        foreach (var p in part.DescendantsAndSelf(W + "p")
                              .Where(e => IsPartiesParagraph(Flatten(e).Text))
                              .ToList())
        {
            if (parties.Count == 0)
            {
                // No parties: the paragraph goes when nothing else is left in it.
                if (Substitute(p, Values(null)) && IsRunlessEmpty(p))
                    p.Remove();
                continue;
            }
            var clones = parties.SelectMany((party, i) => i == 0
                    ? new[] { PartyCopy(p, party) }
                    : new[] { JoinerCopy(p, joiner), PartyCopy(p, party) })
                .ToList();
            // A paragraph carrying sectPr ends a section, so any copy but the last that kept it
            // would start an extra section.
            foreach (var clone in clones.SkipLast(1))
                clone.Element(W + "pPr")?.Element(W + "sectPr")?.Remove();
            p.ReplaceWith(clones);
        }
    }

    private static XElement PartyCopy(XElement p, CoverParty party)
    {
        var bare = new XElement(p);
        Substitute(bare, Values(party));
        return bare;
    }

    // A copy of the parties paragraph reduced to the party name token,
    // without bold or italics, holding the joiner instead of the name.
    private static XElement JoinerCopy(XElement p, string joiner)
    {
        var joined = new XElement(p);
        var (text, runs) = Flatten(joined);
        var at = text.IndexOf("{partyName}", StringComparison.Ordinal);
        // The name run is found the same way as in Substitute, so the joiner lands where the name
        // would. The parties test guarantees the token is in the flattened text, so at is never -1
        // here.
        var nameRun = runs.First(x => x.Start <= at + 1 && at + 1 < x.Start + x.Len).El.Parent!;
        var last = at + "{partyName}".Length - 1;
        var endRun = runs.First(x => x.Start <= last && last < x.Start + x.Len).El.Parent!;
        foreach (var (el, baseStart, baseLen) in runs)
        {
            // Each text element is cut down to its share of the token. With "Between {partyName},"
            // in one element, at is 8 and only "{partyName}" remains.
            var from = Math.Clamp(at - baseStart, 0, baseLen);
            el.Value = el.Value.Substring(from, Math.Clamp(at + "{partyName}".Length - baseStart, 0, baseLen) - from);
        }
        joined.Descendants(W + "r")
              .Where(r => r.IsAfter(endRun) && r.Ancestors(W + "p").First() == joined)
              .Remove();
        nameRun.Element(W + "rPr")?
               .Elements().Where(e => e.Name.LocalName is "b" or "bCs" or "i" or "iCs")
               .Remove();
        Substitute(joined, new Dictionary<string, string> { ["partyName"] = joiner });
        return joined;
    }

    /// The visible text of a paragraph's own runs, with each text element
    /// and its offset and length in that text.
    private static (string Text, List<(XElement El, int Start, int Len)> Runs) Flatten(XElement a)
    {
        var runs = new List<(XElement, int, int)>();
        var text = new System.Text.StringBuilder();
        foreach (var el in a.Descendants(W + "t"))
        {
            var r = el.Parent;
            // Runs of paragraphs nested inside this one are skipped because they are reached as
            // paragraphs of their own. Hidden runs are left out, so tokens in them are never
            // filled or reported.
            if (r?.Name != W + "r"
                || r.Ancestors(W + "p").First() != a
                || IsHidden(r))
                continue;
            runs.Add((el, text.Length, el.Value.Length));
            text.Append(el.Value);
        }
        return (text.ToString(), runs);
    }

    /// Replaces every token that has a value, even when it is split over
    /// several runs: the value goes into the run holding the token's
    /// second character. Returns true when the paragraph has tokens and
    /// all of them resolved to blank values.
    private static bool Substitute(XElement a, IReadOnlyDictionary<string, string> values)
    {
        var (text, runs) = Flatten(a);
        var matches = Token().Matches(text);
        // Blank only when every token has an entry and all of them are whitespace. A token with no
        // value, such as a label left out of the dictionary, keeps the paragraph.
        var blank = matches.Count > 0 && matches.All(m =>
            values.TryGetValue(Name(m)!, out var v) && string.IsNullOrWhiteSpace(v));
        // Matches are replaced from last to first, so the offsets taken from the one Flatten stay
        // valid for earlier matches that share a text element.
        for (var i = matches.Count - 1; i >= 0; i--)
            if (values.TryGetValue(Name(matches[i])!, out var v))
            {
                var s = matches[i].Index;
                var end = s + matches[i].Length;
                foreach (var (el, baseStart, baseLen) in runs)
                {
                    var from = Math.Max(s, baseStart) - baseStart;
                    var to = Math.Min(end, baseStart + baseLen) - baseStart;
                    if (from >= to) continue;
                    // The value goes into the run holding the character after the opening brace. A
                    // token split as "{" and "partyName}" therefore takes the second run's
                    // formatting, and the other runs only lose their share of the token.
                    var isStart = baseStart <= s + 1 && s + 1 < baseStart + baseLen;
                    var p = el.Value;
                    el.Value = p[..from] + (isStart ? v : "") + p[to..];
                    // Keeps leading and trailing spaces of the value.
                    el.SetAttributeValue(XNamespace.Xml + "space", "preserve");
                    // The run that receives the value keeps its text element even when the value
                    // is empty.
                    if (!isStart && el.Value.Length == 0)
                    {
                        var t = el.Parent!;
                        el.Remove();
                        // A run left with nothing but its properties goes too.
                        if (!t.Elements().Any(kids => kids.Name != W + "rPr"))
                            t.Remove();
                    }
                }
            }
        return blank;
    }

    private static bool IsHidden(XElement r) =>
        r.Element(W + "rPr")?.Element(W + "vanish") is { } v
        && (string?)v.Attribute(W + "val") is not ("0" or "false" or "off");

    /// A token match's full key: the bare tag (group 1), label: plus the
    /// label name (group 4), or field: plus the trimmed field name
    /// (group 3); the paired form (group 2 = '!') shares its field's key.
    private static string Name(Match m) => m.Groups[1].Success
        ? m.Groups[1].Value
        : m.Groups[4].Success
            ? LabelPrefix + m.Groups[4].Value
            : FieldPrefix + m.Groups[3].Value.Trim();

    internal static Dictionary<string, string> Values(CoverParty? party) =>
        new(StringComparer.Ordinal)
        {
            ["partyName"] = party?.Name ?? "",
            ["partyRole"] = party?.Role ?? "",
        };

    [GeneratedRegex(@"\{(?:([A-Za-z][A-Za-z0-9]*)|field(!?):([^{}]*)|label:([A-Za-z]+))\}")]
    private static partial Regex Token();
}
