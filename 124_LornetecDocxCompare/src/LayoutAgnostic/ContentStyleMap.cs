using Lornetec.Xml;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Maps content-relative style references to references that resolve within the structure part.
/// </summary>
/// <remarks>
/// A paragraph's <c>w:pStyle</c> and a run's <c>w:rStyle</c> only resolve against that part's own
/// <c>styles.xml</c>: a reference absent there falls back to the document defaults, losing the style's own
/// formatting. A content reference is therefore rewritten to the structure part's style of the same kind and
/// display name (compared ignoring case); a content style without a display name, or a reference the content part
/// does not define, keeps its id when the structure part defines that id with the same kind. Any other reference is
/// removed, and a removed paragraph style's inherited justification is kept as a direct paragraph property.
/// </remarks>
internal sealed class ContentStyleMap {
  /// <summary>The style reference element names mapped to the kind of style they reference.</summary>
  private static readonly IReadOnlyDictionary<XName, string> KindByReference = new Dictionary<XName, string>() {
    [XNames.W.pStyle] = "paragraph",
    [XNames.W.rStyle] = "character",
    [XNames.W.tblStyle] = "table",
  };

  private readonly IReadOnlyDictionary<string, IReadOnlyXElement> _contentStyles;
  private readonly IReadOnlyDictionary<string, string> _structureIds;
  private readonly IReadOnlyDictionary<(string Kind, string Name), string> _structureStyleIds;
  private readonly bool _identity;

  /// <summary>
  /// The identity map never rewrites or drops anything: Resolve returns its input and Rewrite
  /// returns at once.
  /// </summary>
  public static ContentStyleMap Identity { get; } = new ContentStyleMap(null, null, true);

  private ContentStyleMap(
    IReadOnlyXElement? contentStyles,
    IReadOnlyXElement? structureStyles,
    bool identity) {
    _identity = identity;
    // StylesDefinitions keeps the first definition of a duplicated id, so ToDictionary cannot
    // throw on repeated ids.
    _contentStyles = StylesDefinitions(contentStyles).ToDictionary(pair => pair.Key, pair => pair.Value);

    var structure = StylesDefinitions(structureStyles).ToList();
    _structureIds = structure.ToDictionary(pair => pair.Key, pair => KindOf(pair.Value));
    // Names are compared ignoring case but must otherwise match exactly, spaces included; the kind
    // must match exactly.
    var byStructureName = new Dictionary<(string Kind, string Name), string>(new NameIgnoreSpaceComparer());
    foreach (var (styleId, style) in structure) {
      string? name = NameOf(style);
      if (name != null) {
        // TryAdd keeps the first structure style of a given kind and name when several share it.
        byStructureName.TryAdd((KindOf(style), name), styleId);
      }
    }
    _structureStyleIds = byStructureName;
  }

  /// <summary>Builds a map from the content styles onto the structure part's own style ids.</summary>
  public static ContentStyleMap Between(IReadOnlyDocxDocument content, IReadOnlyDocxDocument structure) {
    return new ContentStyleMap(
      content.MainDocxPart.StylesPart?.XRoot,
      structure.MainDocxPart.StylesPart?.XRoot,
      false);
  }

  /// <summary>The structure-part id a content reference should carry, or null when the reference should be dropped.</summary>
  /// <remarks>
  /// A content style of the referenced kind is mapped by its display name to the structure part's style of the
  /// same kind and name; a content style of another kind, or one whose name the structure part lacks, yields null.
  /// A content style without a display name, or an id the content part does not define, keeps its id only when the
  /// structure part defines that id with the same kind.
  /// </remarks>
  public string? Resolve(string contentStyleId, XName referenceName) {
    if (_identity) {
      return contentStyleId;
    }

    // The indexer throws for any element name outside the three reference kinds, so callers may
    // pass only those.
    string kind = KindByReference[referenceName];

    if (_contentStyles.TryGetValue(contentStyleId, out var style)) {
      // A content reference whose style is of another kind is dropped even if the structure part
      // holds a matching id.
      if (KindOf(style) != kind) {
        return null;
      }

      string? name = NameOf(style);
      if (name is null) {
        return Styled(contentStyleId, kind) ? contentStyleId : null;
      }
      return _structureStyleIds.TryGetValue((kind, name), out string? structureId)
        ? structureId : null;
    }
    // An id the content part does not define is kept only on an exact id and kind match in the
    // structure part.
    return Styled(contentStyleId, kind) ? contentStyleId : null;
  }

  /// <summary>Rewrites a content subtree's style references into the structure-part identity space.</summary>
  /// <remarks>
  /// Unmappable style references are removed; a paragraph whose style was removed and that sets no justification
  /// of its own takes the justification the content style chain carried.
  /// </remarks>
  public void Rewrite(XElement subtree) {
    if (_identity) {
      return;
    }

    // The matches are materialized first, because removing elements during a live descendant walk
    // would break the enumeration.
    foreach (var element in subtree.DescendantsAndSelf().Where(e => KindByReference.ContainsKey(e.Name)).ToArray()) {
      string? contentId = element.Attribute(XNames.W.val)?.Value;
      string? resolved = contentId is null ? null : Resolve(contentId, element.Name);
      if (resolved is not null) {
        element.SetAttributeValue(XNames.W.val, resolved);
      } else {
        var parent = element.Parent;
        element.Remove();
        // A direct w:jc on the paragraph wins, so an inherited one is added only when none is
        // present.
        if (element.Name == XNames.W.pStyle && parent?.Name == XNames.W.pPr && parent.Element(XNames.W.jc) == null) {
          // The paragraph named a style the structure part doesn't carry, so it reads as if it named none at
          // all. If the content style chain did carry a justification, materialize it as a direct paragraph
          // property -- the removed style reference no longer reaches it.
          if (contentId is not null && InheritedJustification(contentId) is { } jc) {
            // Inserting in schema order keeps w:pPr children in the sequence WordprocessingML
            // requires.
            parent.InsertInWmlOrder(jc, XNames.W.CT_PPr);
          }
        }
      }
    }
  }

  /// <summary>A deep copy of the <c>w:jc</c> a content style sets or inherits, or null when its chain carries none.</summary>
  /// <remarks>The copy's uuid attributes are stripped.</remarks>
  public XElement? InheritedJustification(string contentStyleId) {
    var seen = new HashSet<string>(StringComparer.Ordinal);
    string? id = contentStyleId;
    // The seen set ends a basedOn cycle, and the walk also stops at the first id the content part
    // does not define.
    while (id is not null && seen.Add(id) && _contentStyles.TryGetValue(id, out var style)) {
      var jc = style.Element(XNames.W.pPr)?.Element(XNames.W.jc);
      if (jc is not null) {
        // The nearest style in the chain that sets w:jc wins, and a copy is returned so the
        // content styles are never changed.
        var clone = jc.Clone();
        clone.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
        return clone;
      }
      id = style.Element(XNames.W.basedOn)?.Attribute(XNames.W.val)?.Value;
    }
    return null;
  }

  /// <summary>Whether the structure part defines a style with this id and of this kind.</summary>
  private bool Styled(string contentStyleId, string kind) {
    return _structureIds.TryGetValue(contentStyleId, out string? structureKind) && structureKind == kind;
  }

  private static IEnumerable<KeyValuePair<string, IReadOnlyXElement>> StylesDefinitions(IReadOnlyXElement? root) {
    var styles = root?.Elements(XNames.W.style) ?? Enumerable.Empty<IReadOnlyXElement>();
    return styles
      .Select(style => (Id: style.Attribute(XNames.W.styleId)?.Value, Style: style))
      .Where(pair => pair.Id is not null)
      .GroupBy(pair => pair.Id!)
      .Select(group => new KeyValuePair<string, IReadOnlyXElement>(group.Key, group.First().Style));
  }

  private static string KindOf(IReadOnlyXElement style) {
    // A style with no w:type is treated as a paragraph style.
    return style.Attribute(XNames.W.type)?.Value ?? "paragraph";
  }

  private static string? NameOf(IReadOnlyXElement style) {
    return style.Element(XNames.W.name)?.Attribute(XNames.W.val)?.Value;
  }

  private sealed class NameIgnoreSpaceComparer : IEqualityComparer<(string Kind, string Name)> {
    public bool Equals((string Kind, string Name) x, (string Kind, string Name) y) {
      return x.Kind == y.Kind && string.Equals(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
    }

    public int GetHashCode((string Kind, string Name) obj) {
      return HashCode.Combine(obj.Kind, StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name));
    }
  }

}
