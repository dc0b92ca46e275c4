using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// A document's HTML div table — the margins Word sizes <c>mso-element:para-border-div</c>
/// paragraphs by — which travels with its web settings part.
/// </summary>
internal sealed class HtmlDivTable
{
    /// <summary>
    /// The WordprocessingML main namespace. Attributes in the web settings part are matched against
    /// it by namespace, not by prefix.
    /// </summary>
    private const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

    /// <summary>Depth at which a reader stops descending. No writer produces anything near
    /// this; it is the reader's own stack, bounded.</summary>
    internal const int MaxNestingDepth = 64;

    /// <summary>
    /// One shared instance, so every document without a usable part gets the same empty table.
    /// </summary>
    private static readonly HtmlDivTable emptyTable =
        new(new Dictionary<string, HtmlDivPath>());

    /// <remarks>
    /// Per PART. The part carries no relationship identifier, so sharing one converter part
    /// between two documents would share their settings. Empty is what every consumer reads
    /// from a document without the part.
    /// </remarks>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebSettingsPart, HtmlDivTable>
        Cache = new();

    /// <summary>
    /// Keyed by div id. A missing key is what makes Resolve return null rather than zero margins.
    /// </summary>
    private readonly Dictionary<string, HtmlDivPath> paths;

    /// <summary>The absent part, a malformed part, and a part with no resolvable id all
    /// read as this. No consumer deviates on the empty table.</summary>
    public static HtmlDivTable Empty { [MethodImpl(MethodImplOptions.NoInlining)] get => null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private HtmlDivTable(Dictionary<string, HtmlDivPath> paths)
    {
    }

    /// <summary>The outermost-first container path, or <c>null</c> for a container the
    /// part does not carry. <c>null</c> is not &quot;margins zero&quot;: an uncarried container is the blanket
    /// mechanism's business —
    /// conflating the two changes separation on any document without the part.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public HtmlDivPath Resolve(string divId)
        => null;

    /// <summary>
    /// Goes through the web settings part, so two documents that share one part share one cached
    /// table.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static HtmlDivTable For(MainDocumentPart main)
        => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static HtmlDivTable TryRead(WebSettingsPart part)
        => null;

    /// <summary>
    /// Internal and stream-based, so a table can be read without a package. Nesting is bounded by
    /// MaxNestingDepth.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static HtmlDivTable Read(Stream stream)
        => null;

    /// <summary>Written as <c>7.60pt</c>. Zero is a value and an absent or malformed token
    /// are no value at all.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static double Margin(string value)
        => default;

    /// <summary>
    /// One div while the table is read. Parent refers to the enclosing node by an int. Margins
    /// start at zero and are set from the parsed tokens.
    /// </summary>
    private sealed class Node
    {
        private readonly string id;
        private readonly int parent;

        private double left;
        private double right;
        private double top;
        private double bottom;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Node(string id, int parent)
        {
        }

        public string Id { [MethodImpl(MethodImplOptions.NoInlining)] get => null; }
        public int Parent { [MethodImpl(MethodImplOptions.NoInlining)] get => 0; }
        public double Left { [MethodImpl(MethodImplOptions.NoInlining)] get => default; [MethodImpl(MethodImplOptions.NoInlining)] set { } }
        public double Right { [MethodImpl(MethodImplOptions.NoInlining)] get => default; [MethodImpl(MethodImplOptions.NoInlining)] set { } }
        public double Top { [MethodImpl(MethodImplOptions.NoInlining)] get => default; [MethodImpl(MethodImplOptions.NoInlining)] set { } }
        public double Bottom { [MethodImpl(MethodImplOptions.NoInlining)] get => default; [MethodImpl(MethodImplOptions.NoInlining)] set { } }
    }
}
