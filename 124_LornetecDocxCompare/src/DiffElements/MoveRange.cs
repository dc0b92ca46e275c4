/*
 * Represents a single move-range boundary marker and renders it as one empty element named by the
 * stored XName. It is a childless leaf that reports ChangeType.Match and has no parents. Start
 * names carry revision attributes for the move id plus a w:name, and any other name gets only w:id
 * set to that move id.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements
{
    internal class MoveRange : IDiffElement
    {
        private readonly XName _name;
        private readonly string _moveName;
        private readonly RevisionId _moveId;

        public ChangeType ChangeType => ChangeType.Match;
        /// <summary>
        /// A new empty array on each access, so the marker never exposes children.
        /// </summary>
        public IReadOnlyCollection<IDiffElement> Children => new IDiffElement[0];
        public IReadOnlyXElement LeftParent => null;
        public IReadOnlyXElement RightParent => null;

        private MoveRange(XName name, string moveName, RevisionId moveId)
        {
            _name = name;
            _moveName = moveName;
            _moveId = moveId;
        }

        public static MoveRange From(XName name, string moveName, RevisionId moveId)
        {
            return new MoveRange(name, moveName, moveId);
        }

        public IEnumerable<XElement> ToXElements(ComparisonState state)
        {
            // For example, a moveToRangeStart with move name "m1" becomes w:moveToRangeStart with
            // revision attributes built from _moveId plus w:name="m1".
            if (_name.IsAnyOf(XNames.W.moveFromRangeStart, XNames.W.moveToRangeStart))
            {
                yield return new XElement(
                    _name,
                    state.ConfigHelper.GetRevisionAttributes(_moveId),
                    new XAttribute(XNames.W.name, _moveName));
            }
            else
            {
                yield return new XElement(
                    _name,
                    new XAttribute(XNames.W.id, _moveId));
            }
        }

        public string ToSimpleString() => _name.ToString();
    }
}
