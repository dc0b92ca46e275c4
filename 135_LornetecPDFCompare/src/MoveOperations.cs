using System.Collections.Generic;
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare;

/// <summary>
/// One move of the edit script with the left (cut) and right (paste) text elements it covers and
/// the edits made inside the moved text.
/// </summary>
internal class MoveOperations
{
    public int MoveId { get; set; }

    public List<LabeledTextElement> LeftElements { get; set; } = null!;

    public List<LabeledTextElement> RightElements { get; set; } = null!;

    public EditScript Edits { get; set; } = null!;
}
