/*
 * Stands for a move range start or end marker rather than a text character. It reports a '\0'
 * value, no change type and no atoms, and builds its ancestry as names only, cut from a
 * neighbouring atom at its last paragraph and ending in the marker's own name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff.Atom
{
    internal class MoveRangeAtom : IDifferenceAtom
    {
        public char Value => '\0';
        public ChangeType ChangeType => ChangeType.NotApplicable;
        public Lornetec.Docx.Compare.Diff.Atom.Atom LeftAtom => null;
        public Lornetec.Docx.Compare.Diff.Atom.Atom RightAtom => null;

        public XName XName { get; }
        public string MoveName { get; }
        public RevisionId MoveId { get; }

        private List<XName> Ancestors { get; }

        public XName GetAncestorType(int depth) => Ancestors[depth];
        public int AncestorCount => Ancestors.Count;

        public MoveRangeAtom(XName name, Lornetec.Docx.Compare.Diff.Atom.Atom neighbourAtom, string moveName, RevisionId moveId)
        {
            // Only names listed in MarkupClass.MoveRangeElements are accepted as the marker
            // element.
            Assert.That(name.IsAnyOf(MarkupClass.MoveRangeElements), $"{nameof(name)}.{nameof(EnumerableExtensions.IsAnyOf)}({nameof(MarkupClass)}.{nameof(MarkupClass.MoveRangeElements)})");
            this.XName = name;
            this.Ancestors = GetAncestorsFromNeighbour(neighbourAtom, name);
            this.MoveName = moveName;
            this.MoveId = moveId;
        }

        /// <summary>
        /// With neighbour ancestry names [document, body, p, r, t], LastIndexOf gives 2, Take(3)
        /// keeps [document, body, p], and the marker name is appended; with no w:p, LastIndexOf
        /// returns -1 and the list holds only the marker name.
        /// </summary>
        private static List<XName> GetAncestorsFromNeighbour(Lornetec.Docx.Compare.Diff.Atom.Atom neighbourAtom, XName name)
        {
            var xNames = neighbourAtom.Ancestors.Select(element => element.Name).ToList();
            var p = xNames.LastIndexOf(XNames.W.p);

            return xNames.Take(p + 1).Append(name).ToList();
        }

        public override string ToString() => XName.LocalName;
    }
}
