/*
 * Record for a moved block: the cut text, the pasted text, the move Id and its EditScript.
 */
#region

using System.Diagnostics.CodeAnalysis;
using Lornetec.Collections;

#endregion

namespace Lornetec.Docx.Compare.Diff.SpecialHandling
{
    internal record TaggedMove(string Cut, string Paste, int Id, EditScript Edits) : ITaggedOperation
    {
    }
}
