/*
 * Records pairs of previously matched left and right elements, each pair tied to a reserved
 * encoding character, and answers lookups by element or by character. Add appends the pair to a
 * list and maps the uuid attribute values of both elements to its list position. Each
 * element-based query then turns an element into its uuid, and that uuid into the pair. The set of
 * reserved characters is kept alongside, so callers can test a character without touching any
 * element.
 */
using Lornetec.Collections;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Utils
{
    /// <summary>
    /// This object contains a set of reserved ComparisonChars with pre-assigned
    /// alignments. The corresponding pair of IReadOnlyXElements have "previously
    /// been aligned" (e.g. divideUniqued blocks). We use this state to speed up
    /// block alignment in pathological cases with many small, highly similar
    /// blocks e.g. through modest recursion.
    /// </summary>
    class PreAlignedElements
    {
      public PreAlignedElements()
      {
        m_characterIndex = new Dictionary<string, int>();
        m_alignments = new List<Alignment>();
        m_targets = new CharSet();
      }

      public void Add(char encodingChar, IReadOnlyXElement left, IReadOnlyXElement right)
      {
        Assert.That(!m_targets.Contains(encodingChar), "Attempted to reuse an alignment target character.");

        // The new pair's index is the list length before appending; for example, after two earlier
        // calls n is 2, and both uuids map to 2.
        int n = m_alignments.Count;
        m_alignments.Add(new Alignment(encodingChar, left, right));
        // Dictionary.Add throws on a key already present, so a uuid can belong to only one pair,
        // and a left and right element sharing one uuid cannot be added.
        m_characterIndex.Add(left.AttributeValue(DR.uuid).AssertNotNull(), n);
        m_characterIndex.Add(right.AttributeValue(DR.uuid).AssertNotNull(), n);
        m_targets.Add(encodingChar);
      }

      public CharSet Targets => m_targets;

      public bool Contains(IReadOnlyXElement elt)
      {
        return m_characterIndex.ContainsKey(elt.AttributeValue(DR.uuid).AssertNotNull());
      }

      public Alignment GetAlignment(IReadOnlyXElement elt)
      {
        if (!m_characterIndex.TryGetValue(elt.AttributeValue(DR.uuid).AssertNotNull(), out var i))
        throw new KeyNotFoundException($"Attempted to lookup alignment for unmatched uuid {DR.uuid}.");
        return m_alignments[i];
      }

      public char GetEncodingCharOrDefault(IReadOnlyXElement element, char defaultChar)
      {
        // Unlike GetAlignment, an element whose uuid was never recorded yields the caller's
        // fallback character instead of throwing.
        if (!m_characterIndex.TryGetValue(element.AttributeValue(DR.uuid).AssertNotNull(), out var i))
          return defaultChar;
        return m_alignments[i].EncodingChar;
      }

      public bool TryGetEncodingChar(IReadOnlyXElement element, out char encoding)
      {
        if (!m_characterIndex.TryGetValue(element.AttributeValue(DR.uuid).AssertNotNull(), out var i))
        {
          encoding = default(char);
          return false;
        }
        encoding = m_alignments[i].EncodingChar;
        return true;
      }

      public bool Contains(char encodingChar) => m_targets.Contains(encodingChar);

      public record struct Alignment(char EncodingChar, IReadOnlyXElement Left, IReadOnlyXElement Right);

      private readonly Dictionary<string, int> m_characterIndex;
      private readonly List<Alignment> m_alignments;
      private readonly CharSet m_targets;
    }
}
