/*
 * Exposes one compared character: its value, its change type, the paired left and right atoms, and
 * its ancestor element names by depth.
 */
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Diff.Atom {
    internal interface IDifferenceAtom {
        char Value { get; }
        ChangeType ChangeType { get; }
        global::Lornetec.Docx.Compare.Diff.Atom.Atom LeftAtom { get; }
        global::Lornetec.Docx.Compare.Diff.Atom.Atom RightAtom { get; }
        XName GetAncestorType(int depth);
        int AncestorCount { get; }
    }
}
