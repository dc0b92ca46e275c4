/*
 * Encodes the end of a structured document tag by handing it to a run-level or block-level codec,
 * chosen by where the tag sits. Decode maps each difference atom one to one to a DiffSdtEnd,
 * without grouping.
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
    internal class SdtEndCodec : IXElementCodec
    {
        private readonly SdtEndRunCodec sdtEndRunCodec;
        private readonly SdtEndBlockCodec sdtEndBlockCodec;

        /// <summary>
        /// Both inner codecs are built from the same character manager that this codec receives.
        /// </summary>
        public SdtEndCodec(SpecialCharacterManager characterManager)
        {
            sdtEndRunCodec = new SdtEndRunCodec(characterManager);
            sdtEndBlockCodec = new SdtEndBlockCodec(characterManager);
        }

        public IEnumerable<Atom> Encode(
            XElementCodecCore codecCore,
            IReadOnlyXElement element,
            Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part
        ) =>
            SdtUtils.GetSdtLevel(element) switch
            {
                SdtLevel.Run => sdtEndRunCodec.Encode(codecCore, element, ancestors, part),
                SdtLevel.Block => sdtEndBlockCodec.Encode(codecCore, element, ancestors, part),
                _ => throw new InvalidCaseException(SdtUtils.GetSdtLevel(element))
            };

        public IEnumerable<IDiffElement> Decode(
            XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms,
            int depth
        ) => dAtoms.Select(DiffSdtEnd.From);
    }
}
