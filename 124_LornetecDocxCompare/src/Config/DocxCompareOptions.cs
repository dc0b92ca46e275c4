using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.Compare.Config {
    /// <summary>
    ///     Determines what to do do with case when determining changes between text.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum CaseSensitivity {
        /// <summary>
        ///     Preserve the case when comparing the text.
        /// </summary>
        CaseSensitive,

        /// <summary>
        ///     Ignore case when comparing the text.
        /// </summary>
        IgnoreCase
    }

    /// <summary>
    ///     Determines what view option for comments to use. These options affect how the results
    ///     are displayed but NOT how the comments are actually compared, in all cases comments
    ///     will be compared though they MAY or MAY NOT be displayed at all.
    ///     NOTE: Having comments visible, may have dramatic impact on the results of the comparison. If comment
    ///     text is complex and long and has lots of instances of text shared with the core text
    ///     then matched text in comments will most likely dominate the matching, which can result in text with
    ///     small changes but a lot of common content in comments (like formatting even!) to be
    ///     apparent almost as delete/inserts or deemed dissimilar, which will prevent the match.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum CommentOptions {
        /// <summary>
        ///     If comments are included in output of comparison then they would be rendered in
        ///     a way that correlates to an edit.
        /// </summary>
        CompareComments,

        /// <summary>
        /// Shows comments from both the modified and the original document.
        /// </summary>
        ShowModifiedAndOriginal,

        /// <summary>
        /// Shows only the comments taken from the original document.
        /// </summary>
        ShowOriginal,

        /// <summary>
        /// Shows only the comments taken from the modified document.
        /// </summary>
        ShowModified,

        /// <summary>
        ///     Do not render the comments at all, though they may be compared nonetheless (which would impact
        ///     the underlying results even though comments are removed from output).
        /// </summary>
        HideAll
    }

    /// <summary>
    ///     Provides the options for how fine or coarse the comparison should go.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum ComparisonResolution {
        /// <summary>
        ///     Performs character-level comparison. This approach detects changes with minimum
        ///     granularity and is suitable for fine-grained detection.
        /// </summary>
        CharacterLevel,

        /// <summary>
        ///     Performs word-level comparison. This does not attempt chunk strings within words
        ///     and is suitable for coarser-grained detection.
        /// </summary>
        WordLevel
    }

    /// <summary>
    ///     Provides settings to use various modes of comparisons which may be especially helpful for unusual
    ///     documents and outputs that Lornetec does not specifically handle otherwise (e.g. comparison against PDFs etc).
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum DocxCompareCompatibilityMode {
        /// <summary>
        ///     The default mode where no special handling is defined for specified types.
        /// </summary>
        None,

        /// <summary>
        ///     Used when comparing from PDFs converted to DOCX, enables a suite of settings including
        ///     normalization between tight and loose layouts etc.
        /// </summary>
        FromPdf,

        /// <summary>
        ///     Similar to FromPdf, this further enhances by being to layout agnostic with added results for
        ///     pagination and indentation that can track content as it moves around.
        /// </summary>
        LayoutAgnosticFromPdf,

        /// <summary>
        ///     Formatting will be ignored from the document and the text will just be compared with all the
        ///     results being tracked direct the specifically added comparison.
        /// </summary>
        TextOnly,

        /// <summary>
        ///     Keeps the older preprocessing: whitespace is not wrapped into markers.
        /// </summary>
        Legacy,

        /// <summary>
        ///     Enables the newest preprocessing, such as marking headings.
        /// </summary>
        Latest,

        /// <summary>
        ///     Keeps the documents' formatting through the comparison; redline side-by-side refuses this mode.
        /// </summary>
        PreserveFormatting
    }

    /// <summary>
    ///     Provides state for an option.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(CamelCaseStringEnumConverter))]
    public enum StyleChangeState {
        /// <summary>
        ///     The feature is turned off.
        /// </summary>
        Hide,

        /// <summary>
        ///     The feature is turned on.
        /// </summary>
        Show
    }
}
