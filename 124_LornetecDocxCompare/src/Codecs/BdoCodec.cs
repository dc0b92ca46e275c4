using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes w:bdo (bidirectional override) markers, one character per direction value.
    /// </summary>
    internal class BdoCodec : BaseReadingDirCodec
    {
        public BdoCodec(SpecialCharacterManager characterManager) : base(characterManager, XNames.W.bdo)
        {
        }
    }
}
