using System;
using System.Collections.Generic;

namespace Lornetec.Bind.Text
{
    /// <summary>
    /// One page of extracted text handed to the resolution algorithm. The text is
    /// addressed by the document it came from, so character spans on the page can be turned
    /// into Word paragraph/character anchors.
    /// </summary>
    public sealed record SuggestPage(
        DocumentVersionRef Document,
        PageText Page,
        IReadOnlyList<PiiSpan> Spans);

    /// <summary>
    /// One occurrence that the resolution algorithm has decided about: the candidate survived
    /// its safety floor, so it may be suggested.
    /// </summary>
    /// <param name="Occurrence">The occurrence: where it is, what it looks like now, and
    /// which surface forms describe it.</param>
    /// <param name="GroupId">Which target entity this occurrence is about.</param>
    /// <param name="Staged">False when the scanner's candidates were thin, and one of the
    /// dictionaries raised recall — the occurrence still rests on scanner evidence.</param>
    /// <param name="Recovered">True when the entity had no scanner candidate on this page and
    /// the range was recovered from a dictionary (a firm roster, or the person table) as an
    /// unlabeled candidate.</param>
    /// <param name="Person">How the candidate was accepted (or recovered): as a person or as
    /// an organization.</param>
    public sealed record ResolvedMention(
        Occurrence Occurrence,
        string GroupId,
        bool Staged,
        bool Recovered,
        string Person)
    {
        /// <summary>The algorithm's grouping key, kept for diagnostics: a
        /// <c>firm:</c>, <c>org:</c> or <c>surname:</c> key.</summary>
        public string GroupKey { get; init; } = "";

        /// <summary>True when the occurrence was grouped by an organization key (firm
        /// sharing applies).</summary>
        public bool OfFirm => GroupKey.StartsWith("firm:", StringComparison.Ordinal);

        /// <summary>True when the occurrence was grouped by a surname key.</summary>
        public bool OfSurname => GroupKey.StartsWith("surname:", StringComparison.Ordinal);
    }

    /// <summary>The full result of resolving one unit's entities.</summary>
    public sealed record EntityResolution(
        SuggestionGrouping Grouping,
        IReadOnlyList<ResolvedMention> Mentions);
}
