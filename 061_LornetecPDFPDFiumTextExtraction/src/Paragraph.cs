/*
 * Holds one paragraph's lines, stored as given without copying, and its index.
 */
using System.Collections.Generic;

namespace Lornetec.PDF.PDFiumTextExtraction {
  public class Paragraph {
    public IReadOnlyList<Line> Lines { get; }
    public int Index { get; }

    public Paragraph(Line[] lines, int index) {
      Index = index;
      Lines = lines;
    }
  }
}
