/*
 * Carries the words raised with the WordsXPrepared event; the sequence is stored as given, so a
 * lazy query reruns each time a handler enumerates Words.
 */
using System;
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    public class WordsXPreparedEventArgs : EventArgs
    {
        private readonly IEnumerable<ParagraphBuckets.Word> _words;

        public IEnumerable<ParagraphBuckets.Word> Words => _words;

        public WordsXPreparedEventArgs(IEnumerable<ParagraphBuckets.Word> words) => _words = words;
    }
}
