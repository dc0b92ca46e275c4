/*
 * Event payload for WordsPrepared, carrying one page's word fragments and its page index. The list
 * is kept by reference, so a passed array stays shared with the sender.
 */
using System;
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction
{
  public class WordsEventArgs : EventArgs
  {
    private readonly IReadOnlyList<Fragment> m_wordFragments;
    private readonly int m_pageIndex;

    public IReadOnlyList<Fragment> WordFragments => m_wordFragments;
    public int PageIndex => m_pageIndex;

    public WordsEventArgs(IReadOnlyList<Fragment> wordFragments, int pageIndex)
    {
      m_wordFragments = wordFragments;
      m_pageIndex = pageIndex;
    }
  }
}
