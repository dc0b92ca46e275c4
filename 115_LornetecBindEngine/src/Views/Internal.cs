using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// Builds a section tree from flat rows, walks it, and finds nodes. No database anywhere: callers pass the rows
/// they read, so the same code reads a history or an association.
internal static class ViewTree
{
    /// Builds the section tree of a history or an association from its flat rows (the root is the one row without a parent).
    public static TreeSection Read(IEnumerable<SnapshotRow> nodes)
    {
        // Rows without a parent are keyed under "", and Single throws unless exactly one such row
        // exists.
        ILookup<string, SnapshotRow> children = nodes.ToLookup(n => n.Parent ?? "");
        // The cast throws if the root row's JSON has no "children" key.
        return (TreeSection)Build(children[""].Single(), children);
    }

    private static TreeNode Build(SnapshotRow row, ILookup<string, SnapshotRow> children)
    {
        JsonObject node = JsonNode.Parse(row.Json)!.AsObject();
        // Only the presence of "children" marks a section. Its children come from the rows that
        // name it as parent, not from that JSON value.
        if (!node.ContainsKey("children"))
        {
            return new TreeEntry(node.Deserialize<Entry>(BindJson.Options)!);
        }

        return new TreeSection(
            (string)node["id"]!,
            (string?)node["title"] ?? "",
            (string?)node["numbering"],
            (string?)node["party"],
            [.. children[row.Id].OrderBy(c => c.Idx).Select(c => Build(c, children))]);
    }

    /// Every entry under a node, in document order.
    public static IReadOnlyList<Entry> EntriesOf(TreeNode node)
    {
        List<Entry> collected = [];
        Collect(node, collected);
        return collected;
    }

    private static void Collect(TreeNode n, List<Entry> collected)
    {
        if (n is TreeEntry entry)
        {
            collected.Add(entry.Entry);
        }
        else
        {
            foreach (TreeNode c in ((TreeSection)n).Children)
            {
                Collect(c, collected);
            }
        }
    }

    /// The numbers of the root's direct sections, under [policy] (the sections are the only numbered nodes).
    public static Dictionary<string, string> SectionNumbers(TreeSection root, ChangePolicy policy)
    {
        Dictionary<string, string> numbers = new(StringComparer.Ordinal);
        for (int i = 0; i < root.Children.Count; i++)
        {
            if (root.Children[i] is TreeSection section)
            {
                // The number counts every child, entries included, so a section that follows one
                // entry is numbered 2 or B.
                numbers[section.Id] = SectionNumber(i + 1, policy);
            }
        }

        return numbers;
    }

    /// A top-level section's number, under [policy]: a number or a letter.
    internal static string SectionNumber(int n, ChangePolicy policy) => policy.SectionNumbers == ChangePolicySectionNumbers.Number ? n.ToString(System.Globalization.CultureInfo.InvariantCulture) : Letters(n);

    /// The policy's joint between a section's numbers.
    internal static string SectionSeparator(ChangePolicy policy) => policy.SectionSeparator switch
    {
        ChangePolicySectionSeparator.Dot => ".",
        ChangePolicySectionSeparator.Dash => "-",
        ChangePolicySectionSeparator.Slash => "/",
        _ => "",
    };

    /// A section's letter: A to Z, then two letters.
    internal static string Letters(int n)
    {
        string result = "";
        // Bijective base 26: 1 is A, 26 is Z, 27 is AA, 28 is AB, 702 is ZZ and 703 is AAA. Zero
        // or a negative n gives "".
        for (int i = n; i > 0; i = (i - 1) / 26)
        {
            char c = (char)('A' + (i - 1) % 26);
            result = c + result;
        }

        return result;
    }

    /// Every node under [root] with its parent section and its depth (depth 1 is the root's children).
    public static IEnumerable<(TreeNode Node, TreeSection Parent, int Depth)> Walk(TreeSection root, int depth = 1)
    {
        foreach (TreeNode n in root.Children)
        {
            // Pre-order: each section comes before its descendants.
            yield return (n, root, depth);
            if (n is TreeSection s)
            {
                foreach ((TreeNode, TreeSection, int) inner in Walk(s, depth + 1))
                {
                    yield return inner;
                }
            }
        }
    }

    /// The node with that id, or null.
    public static TreeNode? Find(TreeSection root, string id)
    {
        // Depth-first in document order, so the first match wins when ids repeat.
        foreach (TreeNode n in root.Children)
        {
            if (n.Id == id)
            {
                return n;
            }

            if (n is TreeSection s && Find(s, id) is { } inner)
            {
                return inner;
            }
        }

        return null;
    }

    /// The entry with that id, or null.
    public static Entry? FindEntry(TreeSection root, string id) => Find(root, id) is TreeEntry e ? e.Entry : null;

    /// The section with that id; the root counts.
    public static TreeSection? FindSection(TreeSection root, string id) => root.Id == id ? root : Find(root, id) as TreeSection;
}

internal static class ViewJson
{
    // Each distinct name is parsed once per type.
    public static T Enum<T>(string value) => Cache<T>.Enums.GetOrAdd(value, v => JsonValue.Create(v)!.Deserialize<T>(BindJson.Options)!);

    // A value's serialized name.
    public static string Name<T>(T value) => (string)JsonSerializer.SerializeToNode(value, BindJson.Options)!;

    /// <summary>
    /// A static generic class gives each T its own cache.
    /// </summary>
    private static class Cache<T>
    {
        /// <summary>
        /// Ordinal keys, so names that differ only in case are parsed and cached separately. A name
        /// that fails to parse throws and is not cached.
        /// </summary>
        public static readonly ConcurrentDictionary<string, T> Enums = new(StringComparer.Ordinal);
    }
}
