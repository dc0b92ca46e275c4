/*
 * Holds three lists behind plain getters and setters; each setter stores the caller's list
 * reference itself, so later edits to that list show through the getter.
 */
using System.Collections.Generic;
using Lornetec.PDF.Compare.Changes;

internal class ComparisonResult
{
    private List<int> selectedIndices;

    private List<int> matchedIndices;

    /// <summary>
    /// Nested lists: each inner list forms one group of Change items.
    /// </summary>
    private List<List<Change>> changeGroups;

    public List<int> GetSelectedIndices() { return this.selectedIndices; }

    public void SetSelectedIndices(List<int> c) { this.selectedIndices = c; }

    public List<int> GetMatchedIndices() { return this.matchedIndices; }

    public void SetMatchedIndices(List<int> c) { this.matchedIndices = c; }

    public List<List<Change>> GetChangeGroups() { return this.changeGroups; }

    public void SetChangeGroups(List<List<Change>> c) { this.changeGroups = c; }
}
