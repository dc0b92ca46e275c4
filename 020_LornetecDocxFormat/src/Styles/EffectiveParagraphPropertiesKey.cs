/*
 * Builds a value-equality key from a paragraph-like element's formatting context: whether it sits
 * inside a w:tbl, that table's w:tblStyle value, and the w:pStyle, w:numId and w:ilvl values of
 * the element's own w:pPr. CreateFromParent reads these five values from the XML. Equals and
 * GetHashCode compare and hash exactly these five fields. So paragraphs that share style and
 * numbering context map to one dictionary entry even when their direct formatting differs.
 */
using System;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>Cache key for effective paragraph tree component.</summary>
    internal class EffectiveParagraphPropertiesKey: IEquatable<EffectiveParagraphPropertiesKey>
    {
        /// <summary>
        /// Kept apart from _tableStyleId so that a paragraph in a table with no style (true, null)
        /// does not equal a paragraph outside any table (false, null).
        /// </summary>
        private readonly bool _inTable;
        private readonly string _tableStyleId;
        private readonly string _pStyleId;
        private readonly string _numId;
        private readonly string _ilvl;

        /// <inheritdoc cref="EffectiveParagraphPropertiesKey"/>
        public EffectiveParagraphPropertiesKey(
            bool inTable, string? tableStyleId, string? pStyleId, string? numId, string? ilvl)
        {
            _inTable = inTable;
            _tableStyleId = tableStyleId;
            _pStyleId = pStyleId;
            _numId = numId;
            _ilvl = ilvl;
        }

        /// <summary>
        /// Create a paragraph properties cache key starting at an element within a paragraph
        /// </summary>
        public static EffectiveParagraphPropertiesKey CreateFromParent(IReadOnlyXElement pPrParent)
        {
            // Takes the first w:tbl that Ancestors() yields. With no table ancestor, table is null
            // and every table-derived value below is null too.
            var table = pPrParent
                .Ancestors()
                .FirstOrDefault(a => a.Name == XNames.W.tbl);
            var tableStyleId = table?
                .Element(XNames.W.tblPr)?
                .Element(XNames.W.tblStyle)?
                .Attribute(XNames.W.val)?.Value;

            // Each ?. chain yields null as soon as any element or attribute on the path is absent.
            // For example, a paragraph in a table styled "Grid" with no w:pPr gives the key (true,
            // "Grid", null, null, null).
            var pStyleId = pPrParent
                .Element(XNames.W.pPr)?
                .Element(XNames.W.pStyle)?
                .Attribute(XNames.W.val)?.Value;

            var numId = pPrParent
                .Element(XNames.W.pPr)?
                .Element(XNames.W.numPr)?
                .Element(XNames.W.numId)?
                .Attribute(XNames.W.val)?.Value;

            var ilvl = pPrParent
                .Element(XNames.W.pPr)?
                .Element(XNames.W.numPr)?
                .Element(XNames.W.ilvl)?
                .Attribute(XNames.W.val)?.Value;

            return new EffectiveParagraphPropertiesKey(
                inTable: table is not null,
                tableStyleId: tableStyleId,
                pStyleId: pStyleId,
                numId: numId,
                ilvl: ilvl);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            return obj is EffectiveParagraphPropertiesKey other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the fields in a fixed order with multiplier 397, and null strings
                // contribute 0. The unchecked block lets the multiplication wrap on overflow
                // instead of throwing. Equal keys hash alike because the same five fields feed
                // Equals.
                var hashCode = _inTable.GetHashCode();
                hashCode = (hashCode * 397) ^ (_tableStyleId != null ? _tableStyleId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_pStyleId != null ? _pStyleId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_numId != null ? _numId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_ilvl != null ? _ilvl.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <inheritdoc />
        public bool Equals(EffectiveParagraphPropertiesKey? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            if (_inTable != other._inTable) return false;
            // String != compares content ordinally rather than references, and it treats two nulls
            // as equal.
            if (_tableStyleId != other._tableStyleId) return false;
            if (_pStyleId != other._pStyleId) return false;
            if (_numId != other._numId) return false;
            if (_ilvl != other._ilvl) return false;

            return true;
        }
    }
}
