using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Compare.Codecs
{
    /// <summary>
    /// Encodes a hidden paragraph wrapper as a single atom.
    /// </summary>
    internal class HiddenParagraphCodec : HiddenWrapperCodec
    {
        public HiddenParagraphCodec(SpecialCharacterManager characterManager) : base(characterManager, DR.hiddenParagraph)
        {
        }
    }
}
