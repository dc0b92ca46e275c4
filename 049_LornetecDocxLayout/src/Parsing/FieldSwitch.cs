namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The switches of a tokenized field instruction (§17.16.4): each switch is its name without the
/// backslash followed by the argument tokens up to the next switch, so <c>DATE \@ "d MMM"</c>
/// gives <c>["@", "d MMM"]</c>. The field type and its own arguments, before the first switch,
/// are not part of any switch.
/// </summary>
internal static class FieldSwitch
{
    public static IReadOnlyList<IReadOnlyList<string>> Parse(IReadOnlyList<string> tokens)
    {
        var switches = new List<IReadOnlyList<string>>();
        List<string>? current = null;
        foreach (var token in tokens)
        {
            if (token.Length > 1 && token[0] == '\\')
            {
                current = [token[1..]];
                switches.Add(current);
            }
            else
            {
                current?.Add(token);
            }
        }

        return switches;
    }

    /// <summary>The first switch named <paramref name="name"/> (case-insensitive), or null.</summary>
    public static IReadOnlyList<string>? Find(IReadOnlyList<IReadOnlyList<string>> switches, string name) =>
        switches.FirstOrDefault(candidate => string.Equals(candidate[0], name, StringComparison.OrdinalIgnoreCase));
}
