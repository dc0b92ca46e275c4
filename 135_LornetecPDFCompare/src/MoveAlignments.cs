/*
 * Holds the cut-side and paste-side chunk lengths of a move, plus nested lists of edit changes.
 */
using System.Collections.Generic;
using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare;

internal class MoveAlignments
{
    public List<int> CutAlignments { get; set; } = null!;
    
    public List<int> PasteAlignments { get; set; } = null!;
    
    public List<List<Change>> Edits { get; set; } = null!;
}
