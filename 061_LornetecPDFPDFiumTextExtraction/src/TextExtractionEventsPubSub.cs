/*
 * Passes one page's word fragments to every WordsPrepared subscriber. When there are no
 * subscribers, the null-conditional invoke makes raising the event do nothing.
 */
using System;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  public class TextExtractionEventsPubSub
  {
    public event EventHandler<WordsEventArgs> WordsPrepared;

    public void NotifyWithWords(Fragment[] wordFragments, int pageIndex)
    {
      WordsPrepared?.Invoke(this, new WordsEventArgs(wordFragments, pageIndex));
    }
  }
}
