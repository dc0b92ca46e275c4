/*
 * Encodes smart-tag end markers through the inherited tag codec, whose hash comes from the
 * marker's ancestor names. Decode turns each difference atom into one DiffSmartTagEnd.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class SmartTagEndCodec : SdtMarkerCodecBase, IXElementCodec
    {
        public SmartTagEndCodec(SpecialCharacterManager characterManager)
            : base(characterManager, DR.smartTagEnd)
        {
        }

        public override IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        )
        {
            // There is no grouping here, so each atom becomes its own element.
            return dAtoms.Select(DiffSmartTagEnd.From);
        }
    }
}
