/*
 * Encodes smart-tag start markers through the inherited tag codec, whose hash comes from ancestor
 * names. Decode maps each difference atom to one DiffSmartTagStart.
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
    internal class SmartTagStartCodec : SdtMarkerCodecBase, IXElementCodec
    {
        public SmartTagStartCodec(SpecialCharacterManager characterManager)
            : base(characterManager, DR.smartTagStart)
        {
        }

        public override IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        )
        {
            // There is no grouping here, so each atom becomes its own element.
            return dAtoms.Select(DiffSmartTagStart.From);
        }
    }
}
