using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes a hidden text wrapper as a single atom, so hidden runs never diff character by
    /// character.
    /// </summary>
    internal class HiddenTextCodec : HiddenWrapperCodec
    {
        public HiddenTextCodec(SpecialCharacterManager characterManager) : base(characterManager, DR.hiddenText)
        {
        }
    }
}
