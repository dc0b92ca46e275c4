/*
 * Declares a two-way codec: Encode turns a document XML element into diff atoms, and Decode
 * rebuilds diff elements from difference atoms.
 */
using System.Collections.Generic;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Codecs {
    internal interface IXElementCodec {
        /// <summary>
        /// The ancestors stack holds the enclosing elements of the element being encoded.
        /// </summary>
        IEnumerable<Diff.Atom.Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors, IReadOnlyDocxPart part);
        IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore, IEnumerable<IDifferenceAtom> dAtoms, int depth);
    }
}
