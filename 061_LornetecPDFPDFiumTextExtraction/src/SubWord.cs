using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public sealed partial class SubWord
    {
        /// <summary>
        /// The length characters of baseWord from offset on; FromWord checks the range and keeps
        /// baseWord a root word.
        /// </summary>
        private SubWord(Word baseWord, int offset, int length)
            : base(baseWord.Characters.Skip(offset).Take(length))
        {
            BaseWord = baseWord;
            OffsetWithinBaseWord = offset;
        }
    }
}
