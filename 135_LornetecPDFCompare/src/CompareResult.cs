/*
 * Holds the read-only outcome of comparing two documents: a result kind, a scroll map, extraction
 * summaries, and the changes in one of two forms, either a change set or a plain change array. The
 * two accessor properties pick whichever form is present, and both prefer the plain array.
 */
using System;

using Lornetec.Json;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Summaries;
using Lornetec.PDF.Compare.ScrollAlignment;

using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    [Serializable]
    public class CompareResult
    {
        public readonly ScrollMap ScrollMap;
        public readonly ResultKind Kind;
        public readonly ChangeSet Changes;
        public readonly Change[] ChangesOld;
        public readonly ExtractionSummaries ExtractionSummaries;

        /// <summary>
        /// The kind marks the two whole-document cases, and the two boolean properties below only
        /// test it.
        /// </summary>
        public enum ResultKind
        {
            Normal,
            DocumentsHaveEntirelyEqualText,
            DocumentsHaveEntirelyDifferentText
        }

        public bool DocumentsHaveEntirelyEqualText => Kind == ResultKind.DocumentsHaveEntirelyEqualText;

        public bool DocumentsHaveEntirelyDifferentText => Kind == ResultKind.DocumentsHaveEntirelyDifferentText;

        /// <summary>
        /// Returns either Changes or ChangesOld, whichever is non-null. 
        ///
        /// If both are null, this expression fails.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Change> EffectiveChangesArray
        {
            get
            {
                // Prefers the plain array; only when it is null is the change set asserted
                // non-null and its changes returned.
                return ChangesOld ?? this.Changes.AssertNotNull().Changes;
            }
        }

        public object ChangesToOutput
        {
            get
            {
                // Casting to object lets the two unrelated types share one null-coalescing
                // expression; the result is asserted non-null.
                return ((object)ChangesOld ?? this.Changes).AssertNotNull();
            }
        }

        public CompareResult(
            ResultKind kind,
            ScrollMap scrollMap,
            ChangeSet changes,
            Change[] changesOld,
            ExtractionSummaries extractionSummaries)
        {
            Kind = kind;
            ScrollMap = scrollMap;
            Changes = changes;
            ChangesOld = changesOld;
            ExtractionSummaries = extractionSummaries;
        }
    }
}
