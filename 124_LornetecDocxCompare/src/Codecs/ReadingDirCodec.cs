using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes w:dir (bidirectional embedding) markers, one character per direction value.
    /// </summary>
    internal class ReadingDirCodec : BaseReadingDirCodec
    {
        public ReadingDirCodec(SpecialCharacterManager characterManager) : base(characterManager, XNames.W.dir)
        {
        }
    }
}
