/*
 * Represents a word as a fixed array of PDF text characters, with its text and highlight region
 * each built on first access and cached. SubWord describes a slice of a word by its base word and
 * an offset. Slicing a SubWord adds the offsets, so a slice always points back at the first
 * non-sub word. The text and highlight region of a slice come from that base word's cached values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class Word : TextElement
    {
        /// <summary>
        /// Filled in by GetWordHighlightRegion on first use and reused after that; every SubWord
        /// highlight wraps the base word's cached region.
        /// </summary>
        private WordHighlightRegion _highlightRegion;
        private readonly IReadOnlyList<PDFiumDocument.TextCharacter> _characters;

        private string _text;

        /// <summary>
        /// ToList enumerates the input once, and the constructor then copies it into an array, so
        /// later changes to the source do not reach the word.
        /// </summary>
        public static Word FromCharacters(IEnumerable<PDFiumDocument.TextCharacter> characters)
        {
            return new Word(characters.ToList());
        }

        internal WordHighlightRegion GetWordHighlightRegion()
        {
            return _highlightRegion ?? (_highlightRegion = new WordHighlightRegion(Characters));
        }

        public IReadOnlyList<PDFiumDocument.TextCharacter> Characters => _characters;

        public override string Text => _text ?? (_text = string.Concat(
            Characters.Select(c => c.IsUnicode ? c.Character : '�')
        ));

        public override HighlightRegion HighlightRegion => GetWordHighlightRegion();

        /// <summary>
        /// SubWord overrides this to add its own offset onto BaseWord, and SubElementInternal gives
        /// the TextElement-typed route to the same slicing.
        /// </summary>
        public virtual SubWord SubElement(int start, int length)
        {
            return SubWord.FromWord(this, start, length);
        }

        protected Word(IEnumerable<PDFiumDocument.TextCharacter> characters)
        {
            _characters = characters.ToArray();
        }

        public override int Length => Characters.Count;

        protected override TextElement SubElementInternal(int start, int length)
        {
            return SubWord.FromWord(this, start, length);
        }

        public override string ToString()
        {
            return $"[\"{Text}\"]";
        }
    }

    public sealed partial class SubWord : Word {

        public readonly Word BaseWord;
        public readonly int OffsetWithinBaseWord;

        /// <summary>
        /// For example, a word of length 5 with start 3 and length 3 gives 6 &gt; 5 and throws.
        /// Given a SubWord at offset 2, start 1 yields offset 3 within that SubWord's BaseWord.
        /// </summary>
        public static SubWord FromWord(Word word, int start, int length) {
            if (start < 0) {
                throw new ArgumentOutOfRangeException(nameof(start), start, "`start` must be non-negative.");
            }
            if (length <= 0) {
                throw new ArgumentOutOfRangeException(nameof(length), length, "`length` must be positive.");
            }
            if (start + length > word.Length) {
                throw new ArgumentOutOfRangeException(nameof(length), length, "`start + length` cannot be greater than the length of the word.");
            }

            if (word is SubWord sub) {
                return new SubWord(sub.BaseWord, sub.OffsetWithinBaseWord + start, length);
            } else {
                return new SubWord(word, start, length);
            }
        }

        /// <summary>
        /// Hides the inherited member, but still returns the character count of this instance.
        /// </summary>
        public new int Length {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => base.Length;
        }
        /// <summary>
        /// Slices the base word's cached text at this offset instead of building new text from this
        /// instance's characters.
        /// </summary>
        public override string Text => BaseWord.Text.Substring(OffsetWithinBaseWord, this.Length);
        public override HighlightRegion HighlightRegion => new SubWordHighlightRegion(BaseWord.GetWordHighlightRegion(), OffsetWithinBaseWord, this.Length);

        /// <summary>
        /// Runs the same checks as FromWord, but against this slice's length; the offset is added
        /// straight onto BaseWord, so slices stay one level deep.
        /// </summary>
        public override SubWord SubElement(int start, int length) {
            if (start < 0) {
                throw new ArgumentOutOfRangeException(nameof(start), start, "`start` must be non-negative.");
            }
            if (length <= 0) {
                throw new ArgumentOutOfRangeException(nameof(length), length, "`length` must be positive.");
            }
            if (start + length > Length) {
                throw new ArgumentOutOfRangeException(nameof(length), length, "`start + length` cannot be greater than the length of the word.");
            }

            return new SubWord(BaseWord, OffsetWithinBaseWord + start, length);
        }

    }
}
