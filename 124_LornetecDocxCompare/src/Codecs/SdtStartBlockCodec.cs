using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes the start marker of a block-level content control. It is a codec type of its own so its
    /// special characters are drawn apart from those of the other level.
    /// </summary>
    internal class SdtStartBlockCodec : SdtMarkerCodecBase, IXElementCodec
    {
        public SdtStartBlockCodec(SpecialCharacterManager characterManager)
            : base(characterManager, DR.sdtStart)
        {
        }

        public override IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        )
        {
            // Each atom becomes its own DiffSdtStart.
            return dAtoms.Select(DiffSdtStart.From);
        }
    }
}
