/*
 * Groups a move's id and sub-edit script with the labeled text elements of its cut and paste
 * sides, either of which may be null.
 */
using System.Collections.Generic;
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare;

internal class MoveWithTextElements
{
    public int MoveId { get; set; }
    
    public EditScript SubEdits { get; set; } = null!;
    
    public List<LabeledTextElement>? Cut { get; set; }
    
    public List<LabeledTextElement>? Paste { get; set; }
}
