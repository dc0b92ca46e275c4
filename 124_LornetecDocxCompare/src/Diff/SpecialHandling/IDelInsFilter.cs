using System.Collections.Generic;

namespace Lornetec.Docx.Compare.Diff.SpecialHandling {
    /// <summary>
    ///     Used when determining if a given delins would need special handling and “tagging”, in particular when
    ///     specific operations are being done in the method InternalDiff.
    /// </summary>
    internal interface IDelInsFilter {
        /// <summary>
        ///     Use to determine if a given delins needs special processing by an tagger.
        /// </summary>
        bool AppliesTo(TaggedDelIns delIns);
    }

    /// <summary>
    ///     Used when a given IDelIns needs special handling and may need to be tagged to ensure it
    ///     is encoded with required tags so it can be decoded to a UI.
    /// </summary>
    internal interface IDelInsTagger : IDelInsFilter {
        /// <summary>
        ///     Creates a set of new IDelIns using the applied IDelInsTagger's that this UI interface implements.
        /// </summary>
        /// <returns>A set of new IDelIns</returns>
        IEnumerable<TaggedDelIns> Tag(TaggedDelIns delIns);
    }

    /// <summary>
    /// Marks delins content that a tagger must handle apart from ordinary text, so that decoding
    /// can restore it to the UI.
    /// </summary>
    internal enum SpecialTreatment {
        None,
        DefaultEncoded,
        Bookmark,
        CommentRef,
        AlternateContent,
        SdtMarkers,
        SoftHyphen,
        /// <summary>
        /// The two IgnoredAffix values tell an affix edit apart from an affix delete, so the tags
        /// stay distinct.
        /// </summary>
        IgnoredAffixEdit,
        IgnoredAffixDelete,
        /// <summary>
        /// An edit that only swaps one quotation mark for another.
        /// </summary>
        QuotationMarkEdit
    }
}
