/*
 * Encodes the start of a structured document tag through a run-level or block-level codec, chosen
 * by the tag's level. Decode maps each difference atom to one DiffSdtStart.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Utils;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class SdtStartCodec : IXElementCodec
    {
        private readonly SdtStartRunCodec sdtStartRunCodec;
        private readonly SdtStartBlockCodec sdtStartBlockCodec;

        /// <summary>
        /// Each inner codec is built here from the shared character manager, once per
        /// SdtStartCodec.
        /// </summary>
        public SdtStartCodec(SpecialCharacterManager characterManager)
        {
            sdtStartRunCodec = new SdtStartRunCodec(characterManager);
            sdtStartBlockCodec = new SdtStartBlockCodec(characterManager);
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part
        ) =>
            SdtUtils.GetSdtLevel(element) switch
            {
                SdtLevel.Run => sdtStartRunCodec.Encode(codecCore, element, ancestors, part),
                SdtLevel.Block => sdtStartBlockCodec.Encode(codecCore, element, ancestors, part),
                _ => throw new InvalidCaseException(SdtUtils.GetSdtLevel(element))
            };

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        ) => dAtoms.Select(DiffSdtStart.From);
    }
}
