/*
 * Builds a value-equality key from the style context that shapes a run's formatting before its
 * direct run properties. That context is the enclosing table and its w:tblStyle, the enclosing
 * paragraph and its w:pStyle, and the w:rStyle in the element's own w:rPr. CreateFromParent reads
 * these values from the XML, and the equality members compare and hash exactly these five fields,
 * so runs sharing that context share one cache entry.
 */
using System;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
    /// <summary>Cache key for effective text component.</summary>
    internal class EffectiveRunPropertiesKey : IEquatable<EffectiveRunPropertiesKey>
    {
        private readonly bool _inTable;
        private readonly string? _tableStyleId;
        /// <summary>
        /// Separates a run with no paragraph ancestor from one whose paragraph has no w:pStyle,
        /// since both leave _paragraphStyleId null.
        /// </summary>
        private readonly bool _inParagraph;
        private readonly string? _paragraphStyleId;
        private readonly string? _runStyleId;

        /// <inheritdoc cref="EffectiveRunPropertiesKey"/>
        public EffectiveRunPropertiesKey(
            bool inTable, string? tableStyleId, bool inParagraph, string? pStyleId, string? rStyleId)
        {
            _inTable = inTable;
            _tableStyleId = tableStyleId;
            _inParagraph = inParagraph;
            _paragraphStyleId = pStyleId;
            _runStyleId = rStyleId;
        }

        /// <summary>
        /// Create a run properties cache key starting at an element within a run
        /// </summary>
        public static EffectiveRunPropertiesKey CreateFromParent(IReadOnlyXElement rPrParent)
        {
            var table = rPrParent
                .Ancestors()
                .FirstOrDefault(a => a.Name == XNames.W.tbl);
            var tableStyleId = table?
                .Element(XNames.W.tblPr)?
                .Element(XNames.W.tblStyle)?
                .Attribute(XNames.W.val)?.Value;

            // The paragraph is found among the element's ancestors, so the paragraph style comes
            // from the first w:p yielded, not from the element's own w:pPr.
            var paragraph = rPrParent
                .Ancestors()
                .FirstOrDefault(a => a.Name == XNames.W.p);
            var paragraphStyleId = paragraph?
                .Element(XNames.W.pPr)?
                .Element(XNames.W.pStyle)?
                .Attribute(XNames.W.val)?.Value;

            // Only the run style is read from the element itself. Other w:rPr children stay out of
            // the key and are layered on by the cache's second stage.
            var runStyleId = rPrParent
                .Element(XNames.W.rPr)?
                .Element(XNames.W.rStyle)?
                .Attribute(XNames.W.val)?.Value;

            return new EffectiveRunPropertiesKey(
                inTable: table is not null,
                tableStyleId: tableStyleId,
                inParagraph: paragraph is not null,
                pStyleId: paragraphStyleId,
                rStyleId: runStyleId);
        }

        /// <inheritdoc />
        public bool Equals(EffectiveRunPropertiesKey? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;

            if (_inTable != other._inTable) return false;
            if (_tableStyleId != other._tableStyleId) return false;
            if (_inParagraph != other._inParagraph) return false;
            if (_paragraphStyleId != other._paragraphStyleId) return false;
            if (_runStyleId != other._runStyleId) return false;

            return true;
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // The as cast turns null or any other type into null, which the typed Equals then
            // rejects.
            return Equals(obj as EffectiveRunPropertiesKey);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = _inTable.GetHashCode();
                // Hashes the two booleans first, unlike the field order in Equals. The order only
                // affects hash spread, since both members use the same five fields.
                hashCode = (hashCode * 397) ^ _inParagraph.GetHashCode();
                hashCode = (hashCode * 397) ^ (_tableStyleId?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (_paragraphStyleId?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (_runStyleId?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
