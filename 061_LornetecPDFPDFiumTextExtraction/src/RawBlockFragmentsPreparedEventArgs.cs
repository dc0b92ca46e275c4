/*
 * Carries a page index and a list of block fragments as event data; the list is stored as passed,
 * not copied.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction {
  public class RawBlockFragmentsPreparedEventArgs : EventArgs {
    public int PageIndex { get; }
    public IReadOnlyList<BlockFragment> BlockFragments { get; }

    public RawBlockFragmentsPreparedEventArgs(int pageIndex, IReadOnlyList<BlockFragment> blockFragments) {
      PageIndex = pageIndex;
      BlockFragments = blockFragments;
    }
  }
}
