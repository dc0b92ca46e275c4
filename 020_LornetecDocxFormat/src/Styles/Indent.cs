/*
 * Merges two w:ind elements by grouping their attributes into slots. In each slot, start and left,
 * end and right, or hanging and firstLine share a place, and so do the matching Chars variants.
 * MergeAlt normalizes both sides through GetEffectiveIndent, keys each side's attributes by slot,
 * merges them, and builds a new Indent from the merged values.
 */
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using System;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>
    /// An indent formatting element and the associated merge logic.
    /// </summary>
    public sealed partial class Indent : MergedAttributeProperty
    {
        /// <summary>
        /// Each list puts the Chars forms before the plain ones, and the start/end names before
        /// left/right.
        /// </summary>
        private static readonly XName[] LeftIndentAliases = { XNames.W.startChars, XNames.W.leftChars, XNames.W.start, XNames.W.left, };
        private static readonly XName[] RightIndentAliases = { XNames.W.endChars, XNames.W.rightChars, XNames.W.end, XNames.W.right, };
        private static readonly XName[] FirstLineIndentAliases = { XNames.W.hangingChars, XNames.W.firstLineChars, XNames.W.hanging, XNames.W.firstLine };

        internal override StyleProperty Merge(StyleProperty other)
        {
            return (MergeAlt(((Indent)other)));
        }

        private Indent MergeAlt(Indent a)
        {
            // ToDictionary throws if two attributes fall into one slot, so each side's effective
            // indent must hold at most one attribute per slot. For example, left="720" together
            // with start="360" would throw.
            var results = GetEffectiveIndent().Attributes
                .ToDictionary(SortOutAttribute);

            // The other indent's slots call Merge with this instance's slots as the argument and
            // false as the flag. That order and the flag decide how a slot present on both sides
            // resolves.
            return new Indent(
                a.GetEffectiveIndent().Attributes
                    .ToDictionary(SortOutAttribute)
                    .Merge(results, false).Values);
        }

        private static IndentKey SortOutAttribute(IReadOnlyXAttribute attr)
        {
            // Matching uses LocalName only, so the attribute's namespace plays no part.
            return attr.Name.LocalName switch
            {
                "start" => IndentKey.Left,
                "left" => IndentKey.Left,
                "end" => IndentKey.Right,
                "right" => IndentKey.Right,
                "hanging" => IndentKey.FirstLine,
                "firstLine" => IndentKey.FirstLine,
                "startChars" => IndentKey.LeftChars,
                "leftChars" => IndentKey.LeftChars,
                "endChars" => IndentKey.RightChars,
                "rightChars" => IndentKey.RightChars,
                "hangingChars" => IndentKey.FirstLineChars,
                "firstLineChars" => IndentKey.FirstLineChars,
                // should never happen - we only ever create this class
                // with the supported set of indent keys
                _ => throw new ArgumentOutOfRangeException(nameof(attr)),
            };
        }
    }
}
