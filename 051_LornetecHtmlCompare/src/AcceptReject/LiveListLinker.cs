/*
 * Rebuilds Word-style live numbering for reviewed ordered HTML lists. Link takes the outermost
 * list containers and collects their li paragraphs into units, joining units whose first items
 * share a ListId, and drops any unit that touches a non-ordered list. Each unit is split into
 * epochs, which are matched against the declared definitions or given a generated @list block. The
 * matched or generated id is then written onto each item as an mso-list value. Only after all
 * epochs are linked are stray mso-list values and marker attributes cleared, because the level
 * data is read from those attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists;

namespace Lornetec.Html.Compare.AcceptReject
{
  /// <summary>
  /// Turns the source-marker structure of reviewed ordered lists into live
  /// <c>mso-list</c> numbering. Each run of items is bound to a declared word-list
  /// definition when one matches its levels, or gets a new <c>@list</c> definition
  /// block otherwise. Every run gets its own override number. Items that are not
  /// linked lose their <c>mso-list</c> styling and their marker attributes.
  /// </summary>
  internal static class LiveListLinker
  {
    public const string DefinitionsAttribute
      = "data-word-lists";

    // Word number formats keyed by the ordered list's type attribute.
    static readonly Dictionary<string, string> _numberFormats = new Dictionary<string, string>
    {
      ["1"] = "decimal",
      ["a"] = "alpha-lower",
      ["A"] = "alpha-upper",
      ["i"] = "roman-lower",
      ["I"] = "roman-upper"
    };

    /// <summary>
    /// Per-item source-marker attributes that _LevelOf reads and _SettleUnlinked removes once
    /// linking is done.
    /// </summary>
    static readonly string[] _markerAttributes =
    {
      "data-marker-template", "data-marker-column",
      "data-marker-indent", "data-marker-position"
    };

    /// <summary>
    /// Units and their epochs are processed in document order, so list ids and override numbers are
    /// handed out in that order.
    /// </summary>
    public static void Link(HtmlDocument document, WordListDefinitions declared)
    {
      var state
        = new LiveListState(declared);
      var blocks
        = new List<string>();
      var linked
        = new HashSet<HtmlElement>();

      foreach (var epoch in _Units(document).SelectMany(_Epochs))
      {
        var levels
          = epoch.Levels;
        // Null when no declared list fits every level of this epoch; a generated id then gets its
        // own block.
        var declaredId
          = _Identify(declared, levels);

        if (declaredId == null)
        {
          declaredId
            = state.NextId();

          blocks.Add(
            _Block(
              declaredId, levels, declared
            )
          );
        }

        // Each epoch gets a new override even when it reuses a declared list id, so separate runs
        // restart their numbering independently.
        var listOverride
          = state.Override();

        foreach (var member in epoch.Members)
        {
          var depth
            = _Depth(member.Container);

          // Clearing first leaves exactly one mso-list value, e.g. id l2, depth 2, override 5
          // gives "l2 level2 lfo5".
          _Strip(member.Item);

          member.Item.Style.AddValue(
            "mso-list"
            , declaredId + " level" + _Number(depth)
              + " lfo" + _Number(listOverride)
          );

          _MarkerIndent(
            member.Item
            , _LevelAt(levels, depth)
          );

          linked.Add(member.Item);
        }
      }

      // These two passes must follow the loop: _LevelOf reads the data-marker attributes that
      // _SettleUnlinked removes, and _StripSource relies on the complete linked set.
      _StripSource(document, linked);
      _SettleUnlinked(document, linked);

      if (blocks.Count > 0)
      {
        document.Body.Attributes[DefinitionsAttribute]
          = string.Join("\n", blocks);
      }
    }

    static LiveListLinker.Level _LevelAt(
      IEnumerable<LiveListLinker.Level> levels
      , int depth
    )
    {
      // Returns null when the epoch has no level at this depth, which _MarkerIndent accepts.
      return levels.FirstOrDefault(
        level => level.Depth == depth
      );
    }

    static void _MarkerIndent(
      HtmlParagraph item
      , LiveListLinker.Level level
    )
    {
      // PopValue is repeated until it reports nothing left, so every earlier margin-left and
      // tab-stops value is removed, not just one.
      while (item.Style.PopValue("margin-left")) { }
      while (item.Style.PopValue("tab-stops")) { }
      item.Style.AddValue("margin-left", "0cm");

      HtmlListMarkerFormatter
        .WearFirstRunFont(
          item
          , item
          , HtmlListMarkerFormatter.NumberFontProperties
        );

      // A tab stop is only emitted when the item's column differs from the default column for its
      // depth.
      if (level != null && _HasOwnColumn(level))
      {
        item.Style.AddValue(
          "tab-stops"
          , "list " + level.Column
        );
      }
    }

    static void _SettleUnlinked(HtmlDocument document, HashSet<HtmlElement> linked)
    {
      foreach (var element in document.Body.Descendants().ToList())
      {
        // An unlinked paragraph that still carries data-list or data-list-before keeps
        // data-marker-position; every other element loses all four marker attributes.
        var stale
          = !linked.Contains(element)
            && _CarriesSourceList(element);

        foreach (var key in _markerAttributes)
        {
          if (stale && key == "data-marker-position")
          {
            continue;
          }

          element.Attributes?.Remove(key);
        }
      }
    }

    static bool _CarriesSourceList(HtmlElement element)
    {
      if (!(element is HtmlParagraph))
      {
        return false;
      }

      // A non-null data-list-before counts when data-list is absent.
      if (element.Attributes?["data-list"] == null)
      {
        return element.Attributes?["data-list-before"] != null;
      }

      return true;
    }

    static void _StripSource(HtmlDocument document, HashSet<HtmlElement> linked)
    {
      foreach (var element in document.Body.Descendants().ToList())
      {
        if (linked.Contains(element))
        {
          continue;
        }

        _Strip(element);
      }
    }

    static void _Strip(HtmlElement element)
    {
      while (element.Style.PopValue("mso-list")) { }
    }

    /// <summary>
    /// A root whose first item has a ListId already seen on an earlier root's first item is
    /// appended to that earlier unit, so a list broken by other content continues as one unit.
    /// </summary>
    static List<List<LiveListLinker.Member>> _Units(HtmlDocument document)
    {
      var units
        = new List<List<LiveListLinker.Member>>();
      var anchors
        = new Dictionary<ListId, int>();

      foreach (var container in _Roots(document))
      {
        var members
          = _Members(container);

        if (members.Count == 0)
        {
          continue;
        }

        if (members[0].Item.ListId is { } recorded
            && anchors.TryGetValue(recorded, out var anchor))
        {
          units[anchor].AddRange(members);

          continue;
        }

        if (members[0].Item.ListId is { } recordedId)
        {
          anchors[recordedId] = units.Count;
        }

        units.Add(members);
      }

      // Filtering happens after merging, so a unit is dropped whole if any member sits in a list
      // container that is not an HtmlOrderedList.
      return units
        .Where(
          list => list.All(
            member => member.Container
              is HtmlOrderedList
          )
        )
        .ToList();
    }

    static IEnumerable<HtmlContainer> _Roots(HtmlDocument document)
    {
      // Only list containers with no list-container ancestor count as roots; nested lists are
      // reached through their root's descendants.
      return document.Body.Descendants<HtmlContainer>()
        .Where(
          container => container is IListContainer
            && !container.Ancestors<IListContainer>()
                .Any()
        )
        .ToList();
    }

    static List<LiveListLinker.Member> _Members(HtmlContainer container)
    {
      return container.DescendantsAndSelf()
        .OfType<HtmlParagraph>()
        .Where(
          paragraph => paragraph.TagName == "li"
        )
        .Select(
          item =>
            new LiveListLinker.Member(
              item
              , item.Ancestors<HtmlContainer>().First(
                ancestor => ancestor is IListContainer
              )
            )
        )
        .ToList();
    }

    static int _Depth(HtmlContainer container)
    {
      // Depth is one plus the number of enclosing list containers, capped at 8: a list inside two
      // others is depth 3.
      return Math.Min(
        1 + container.Ancestors<HtmlContainer>().Count(
          ancestor => ancestor is IListContainer
        )
        , 8
      );
    }

    // Splits a unit into runs: a run ends where a depth already seen comes back
    // with a different format or template.
    static IEnumerable<LiveListLinker.Epoch> _Epochs(IReadOnlyList<LiveListLinker.Member> unit)
    {
      var members
        = new List<LiveListLinker.Member>();
      var levels
        = new Dictionary<int, LiveListLinker.Level>();

      foreach (var member in unit)
      {
        var level
          = _LevelOf(member);

        if (levels.TryGetValue(level.Depth, out var seen)
            && _Differs(seen, level))
        {
          yield return new LiveListLinker.Epoch(members, _Definition(levels));

          members
            = new List<LiveListLinker.Member>();
          levels
            = new Dictionary<int, LiveListLinker.Level>();
        }

        // A repeated depth with the same format and template keeps its first Level and only merges
        // the position.
        levels[level.Depth]
          = levels.TryGetValue(level.Depth, out var existing)
            ? existing with { Position = _Merged(existing.Position, level.Position) }
            : level;

        members.Add(member);
      }

      if (members.Count > 0)
      {
        yield return new LiveListLinker.Epoch(members, _Definition(levels));
      }
    }

    static bool _Differs(LiveListLinker.Level first, LiveListLinker.Level second)
    {
      return first.Format != second.Format || first.Template != second.Template;
    }

    /// <summary>
    /// Equal values or one null give the other value; two different non-null positions, such as
    /// "right" and "center", fall back to "left".
    /// </summary>
    static string _Merged(string first, string second)
    {
      if (first == second)
      {
        return first;
      }

      if (first == null)
      {
        return second;
      }

      if (second != null)
      {
        return "left";
      }

      return first;
    }

    static List<LiveListLinker.Level> _Definition(
      Dictionary<int, LiveListLinker.Level> levels
    )
    {
      var ordered
        = levels
          .Values
          .ToList();

      // Levels come out sorted by depth, the order in which _Block writes the level rules.
      return ordered.OrderBy(
        level => level.Depth
      ).ToList();
    }

    static LiveListLinker.Level _LevelOf(LiveListLinker.Member member)
    {
      return new LiveListLinker.Level(
        _Depth(member.Container)
        , WordListDefinitions.NormaliseTemplate(member.Item.Attributes["data-marker-template"])
        , member.Container.Attributes["type"]
        , _Start(member.Container.Attributes["start"])
        , member.Item.Attributes["data-marker-column"]
        , member.Item.Attributes["data-marker-indent"]
        , member.Item.Attributes["data-marker-position"]
      );
    }

    static int _Start(string value)
    {
      // A missing or non-integer start attribute counts as 1.
      if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var start))
      {
        return 1;
      }

      return start;
    }

    static string _Identify(WordListDefinitions declared, IReadOnlyList<LiveListLinker.Level> levels)
    {
      // A candidate is a distinct list name from the adoptable rules for which every epoch level
      // has a matching rule. The first candidate that also passes the column check is returned,
      // otherwise null.
      return declared.Levels
        .Where(rule => rule.IsAdoptable)
        .Select(rule => rule.List)
        .Distinct()
        .Where(
          list => levels.All(
            level => declared.Levels.Any(
              rule => _Matches(rule, list, level)
            )
          )
        )
        .ToList()
        .FirstOrDefault(
          list => levels.All(
            level => _Fits(declared, list, level)
          )
        );
    }

    static bool _Fits(WordListDefinitions declared, string list, LiveListLinker.Level level)
    {
      // A level without a column always fits. Otherwise some matching rule must either have no
      // column or pass WidenedColumn.IsWholeStepPast.
      return level.Column == null
        || declared.Levels.Any(
          rule => _Matches(rule, list, level)
            && (rule.Column == null
              || WidenedColumn.IsWholeStepPast(rule.Column, level.Column))
        );
    }

    static bool _HasOwnColumn(LiveListLinker.Level level)
    {
      return level.Column != null
        && !HtmlListMarginFormatter.IsLevelDefaultColumn(level.Column, level.Depth);
    }

    static bool _Matches(WordListDefinitions.Level rule, string list, LiveListLinker.Level level)
    {
      if (rule.IsAdoptable
          && rule.List == list
          && rule.Depth == level.Depth
          && WordListDefinitions.NormaliseTemplate(rule.Template) == level.Template)
      {
        // A null format counts as "1" on both sides, and starts must be equal.
        if ((rule.Format ?? "1") == (level.Format ?? "1") && rule.Start == level.Start)
        {
          // Position is only compared when the item recorded one; a rule without a position counts
          // as "left".
          if (level.Position != null)
          {
            return (rule.Position ?? "left") == level.Position;
          }

          return true;
        }
      }

      return false;
    }

    static string _Position(LiveListLinker.Level level, WordListDefinitions declared)
    {
      // Precedence: the item's own position, then a position all matching declared rules agree on,
      // then the format default.
      return level.Position
        ?? _DeclaredPosition(declared, level)
        ?? _DefaultPosition(level.Format);
    }

    static string _DeclaredPosition(WordListDefinitions declared, LiveListLinker.Level level)
    {
      // Rules from every declared list are considered here, not only the one matched for the
      // epoch.
      var positions
        = declared.Levels
          .Where(
            rule => rule.IsAdoptable
              && rule.Depth == level.Depth
              && WordListDefinitions.NormaliseTemplate(rule.Template) == level.Template
              && (rule.Format ?? "1") == (level.Format ?? "1")
          )
          .Select(rule => rule.Position ?? "left")
          .Distinct()
          .ToList();

      // No candidate, or several disagreeing ones, gives null so _Position falls through to the
      // format default.
      if (positions.Count != 1)
      {
        return null;
      }

      return positions[0];
    }

    static string _DefaultPosition(string format)
    {
      // Roman numeral formats default to right-aligned numbers; all others default to left.
      if (format == "i" || format == "I")
      {
        return "right";
      }

      return "left";
    }

    static string _Block(string id, IReadOnlyList<LiveListLinker.Level> levels, WordListDefinitions declared)
    {
      var rules
        = levels
          .Select(level => (Depth: level.Depth, Properties: _Properties(level, declared)))
          .ToList();

      var body
        = string.Concat(
          rules.Select(
            rule => "@list " + id + ":level" + _Number(rule.Depth)
              + "\n\t{" + string.Join(";\n\t", rule.Properties) + ";}\n"
          )
        );

      // The signature omits the list id, so two blocks with identical level properties get the
      // same mso-list-id.
      var signature
        = string.Join(
          "|"
          , rules.Select(
            rule => _Number(rule.Depth) + ":" + string.Join(";", rule.Properties)
          )
        );

      // Output is a header rule carrying mso-list-id and mso-list-type, followed by one "@list
      // id:levelN" rule per level.
      return "@list " + id + "\n\t{mso-list-id:" + _ListIdentifier(signature)
        + ";\n\tmso-list-type:hybrid;}\n" + body;
    }

    static List<string> _Properties(LiveListLinker.Level level, WordListDefinitions declared)
    {
      var properties
        = new List<string>();

      // mso-level-start-at is only written for starts other than 1.
      if (level.Start != 1)
      {
        properties.Add("mso-level-start-at:" + _Number(level.Start));
      }

      properties.Add("mso-level-number-format:" + _NumberFormat(level.Format));
      // Without a template the text defaults to the depth placeholder, e.g. "%2." at depth 2.
      properties.Add(
        "mso-level-text:\""
        + _Escape(level.Template ?? "%" + _Number(level.Depth) + ".")
        + "\""
      );

      if (_HasOwnColumn(level))
      {
        properties.Add("mso-level-tab-stop:" + level.Column);
        properties.Add("margin-left:" + level.Column);
      }
      else
      {
        properties.Add("mso-level-tab-stop:none");
      }

      properties.Add("mso-level-number-position:" + _Position(level, declared));
      // The indent is emitted negated as a hanging indent, e.g. 36pt becomes text-indent:-36pt;
      // 18.0pt is used when none was recorded.
      properties.Add("text-indent:-" + (level.Indent ?? "18.0pt"));

      return properties;
    }

    static string _Number(int value)
    {
      return value.ToString(CultureInfo.InvariantCulture);
    }

    static string _NumberFormat(string type)
    {
      // The lookup is case-sensitive, so "a" and "A" map to different formats; null or unknown
      // types become decimal.
      if (type == null || !_numberFormats.TryGetValue(type, out var format))
      {
        return "decimal";
      }

      return format;
    }

    static string _Escape(string text)
    {
      // Backslashes are escaped first so the backslashes added by later replacements are not
      // doubled. Semicolons, braces and line breaks become CSS hex escapes closed by a trailing
      // space.
      return text
        .Replace("\\", "\\\\")
        .Replace("(", "\\(")
        .Replace(")", "\\)")
        .Replace("\"", "\\\"")
        .Replace(";", "\\00003b ")
        .Replace("{", "\\00007b ")
        .Replace("}", "\\00007d ")
        .Replace("\r", "\\00000d ")
        .Replace("\n", "\\00000a ");
    }

    // A stable ten-digit list id derived from the definition's content (FNV-1a).
    static string _ListIdentifier(string signature)
    {
      uint hash = 2166136261u;

      foreach (var character in signature)
      {
        // Each UTF-16 character is XORed in as a whole 16-bit value, and the multiplication relies
        // on uint wraparound.
        hash ^= character;
        hash *= 16777619u;
      }

      // Adding 10^9 to the remainder keeps the id between 1000000000 and 1999999999, so it always
      // has ten digits.
      return (1000000000L + hash % 1000000000L).ToString(CultureInfo.InvariantCulture);
    }

    // The item and the list container it sits in: the nearest list container above it.
    sealed record Member(HtmlParagraph Item, HtmlContainer Container);
    /// <summary>
    /// One run of a unit: its items and the merged level definition sorted by depth.
    /// </summary>
    sealed record Epoch(
      IReadOnlyList<LiveListLinker.Member> Members
      , IReadOnlyList<LiveListLinker.Level> Levels
    );
    // One level's marker coordinates, read from an item and its list container.
    sealed record Level(
      int Depth
      , string Template
      , string Format
      , int Start
      , string Column
      , string Indent
      , string Position
    );

    // Hands out list ids not taken by the declared definitions, and override
    // numbers above the highest declared one.
    sealed class LiveListState
    {
      /// <summary>
      /// Every list name used by a declared rule, adoptable or not, so generated ids never collide
      /// with them.
      /// </summary>
      readonly HashSet<string> _taken;
      int _next;
      int _override;

      public LiveListState(WordListDefinitions declared)
      {
        _taken
          = declared.Levels
            .Select(level => level.List)
            .ToHashSet();
        _override
          = declared.HighestOverride;
      }

      public string NextId()
      {
        // Skips taken names: if l0 and l1 are taken, l2 is returned and the next call starts
        // checking at l3.
        while (_taken.Contains("l" + _next.ToString(CultureInfo.InvariantCulture)))
        {
          _next++;
        }

        return "l" + (_next++).ToString(CultureInfo.InvariantCulture);
      }

      public int Override()
      {
        // Pre-increment, so the first override handed out is one above the highest declared
        // override.
        return ++_override;
      }
    }
  }
}
