using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Model.Parsers
{
  internal class TextParser : IParser
  {
    private static readonly Dictionary<XName, char> charMap = new Dictionary<XName, char>
    {
      {XNames.W.tab,"\t"[0]},
      // note \r is intentional because we treat Windows CRLF as a single atomic Word pilcrow which must be unwound on serialization (see the DeletionSerializer for more).
      {XNames.W.cr, "\r"[0]},
      {XNames.W.softHyphen, "\u00AD"[0]},
      {XNames.W.noBreakHyphen, "‑"[0]}
    };

    /// <summary>
    /// Built from charMap, so each mapped character must be distinct or ToDictionary throws on a
    /// duplicate key during type initialization.
    /// </summary>
    private static readonly Dictionary<char, XName> charMapReverse = charMap.ToDictionary(kv => kv.Value, kv => kv.Key);
    public static Dictionary<char, XName> CharacterMap => charMapReverse;

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
      // special case for deletion and insertion of pilcrows
      string value = element.Value;
      // A pilcrow only counts as a redline marker when it is the whole value and carries the
      // redlinePilcrow attribute; any other '¶' falls through to plain text.
      if (value.Length == 1 && value[0] == '¶' && element.Attribute(DR.redlinePilcrow) != null)
      {
        yield return new RedlinePilcrow();
        // note: {r/ins/del}Pr can also accompany a pilcrow, that we throw away
        yield break;
      }

      // The redlineNumbering attribute is checked before the element name, so it wins even on w:t
      // or w:delText.
      if (element.Attribute(DR.redlineNumbering) != null)
      {
        yield return new RedlineNumbering(element.Value);
      }
      else if (element.Name.IsAnyOf(XNames.W.t, XNames.W.delText))
      {
        yield return new Text(element.Value);
      }
      else if (charMap.TryGetValue(element.Name, out char c))
      {
        // Mapped elements such as w:tab become one-character Text, e.g. w:tab gives "\t".
        yield return new Text(c.ToString());
      }
      else
      {
        // Any element not handled above is rejected instead of skipped, so no text is silently
        // lost.
        throw new ArgumentOutOfRangeException(nameof(element), element.Name, "unhandled text element");
      }
    }
  }
}
