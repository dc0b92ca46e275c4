using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging.Messages
{
    /// <summary>
    /// Wire names are the snake_case DataMember names, not the property names. Renaming a property
    /// is harmless, but changing a Name breaks peers that use the old key. Every bool defaults to
    /// false, so a new instance compares none of these parts until a flag is set.
    /// </summary>
    [Serializable]
    [DataContract]
    public class RedlineOptions
    {
        /// <summary>
        /// If string text is deleted, highlight the additional styling as a change.
        /// </summary>
        [DataMember(Name="include_style_changes")]
        public bool IncludeStyleChanges { get; set; }

        /// <summary>
        /// If only bullet or numbering streams are modified, highlight as a change.
        /// </summary>
        [DataMember(Name = "compare_bullets_and_numbering")]
        public bool CompareBulletsAndNumbering { get; set; }

        /// <summary>
        /// Include tables of contents in change reporting.
        /// </summary>
        [DataMember(Name = "compare_tables_of_contents")]
        public bool CompareTablesOfContents { get; set; }

        /// <summary>
        /// Include images in change reporting.
        /// </summary>
        [DataMember(Name = "compare_images")]
        public bool CompareImages { get; set; }

        /// <summary>
        /// Include text boxes in change reporting.
        /// </summary>
        [DataMember(Name = "compare_text_boxes")]
        public bool CompareTextBoxes { get; set; }

        /// <summary>
        /// Include headers in change reporting.
        /// </summary>
        [DataMember(Name = "compare_headers")]
        public bool CompareHeaders { get; set; }

        /// <summary>
        /// Include footers in change reporting.
        /// </summary>
        [DataMember(Name = "compare_footers")]
        public bool CompareFooters { get; set; }

        /// <summary>
        /// Include footnotes and endnotes in change reporting.
        /// </summary>
        [DataMember(Name = "compare_footnotes_and_endnotes")]
        public bool CompareFootnotesAndEndnotes { get; set; }

        /// <summary>
        /// Include tables in change reporting.
        /// </summary>
        [DataMember(Name = "compare_tables")]
        public bool CompareTables { get; set; }

        /// <summary>
        /// Include watermarks in change reporting.
        /// </summary>
        [DataMember(Name = "compare_watermarks")]
        public bool CompareWatermarks { get; set; }

        /// <summary>
        /// Include math equations in change reporting.
        /// </summary>
        [DataMember(Name = "compare_math_equations")]
        public bool CompareMathEquations { get; set; }

        /// <summary>
        /// Include cover pages in change reporting.
        /// </summary>
        [DataMember(Name = "compare_cover_pages")]
        public bool CompareCoverPages { get; set; }

        /// <summary>
        /// Include hidden text in change reporting.
        /// </summary>
        [DataMember(Name = "compare_hidden_text")]
        public bool CompareHiddenText { get; set; }

        /// <summary>
        /// Include detection of moved text in change reporting.
        /// </summary>
        [DataMember(Name = "detect_moved_text")]
        public bool DetectMovedText { get; set; }

        /// <summary>
        /// Perform case insensitive comparison.
        /// </summary>
        [DataMember(Name = "case_insensitive_comparison")]
        public bool CaseInsensitiveComparison { get; set; }

        /// <summary>
        /// Level of detail in comparison.
        /// </summary>
        [DataMember(Name = "comparison_resolution")]
        public ComparisonResolutionType ComparisonResolution { get; set; }

        /// <summary>
        /// How to handle comments present in the documents.
        /// </summary>
        [DataMember(Name = "comment_options")]
        public CommentOptionsType CommentOptions { get; set; }

        /// <summary>
        /// Preserve accepted comments if CommentOptions is set to hide. Otherwise ignored.
        /// </summary>
        [DataMember(Name="preserve_accepted_comments")]
        public bool PreserveAcceptedComments { get; set; }

        /// <summary>
        /// Flatten all dynamic content to static strings before diffing
        /// </summary>
        [DataMember(Name="flatten_dynamic_content")]
        public bool FlattenDynamicContent { get; set; }

        /// <summary>
        /// Ignore change in quotation marks for the comparison
        /// </summary>
        [DataMember(Name = "ignore_quotation_marks")]
        public bool IgnoreQuotationMarks { get; set; }

        /// <summary>
        /// Ignore change in white spaces for the comparison.
        /// </summary>
        [DataMember(Name = "ignore_whitespace")]
        public bool IgnoreWhitespace { get; set; }

        /// <summary>
        /// The first member, Character, is value 0. So a new instance, or a message that omits
        /// comparison_resolution, gets character-level comparison.
        /// </summary>
        public enum ComparisonResolutionType
        {
            /// <summary>
            /// The EnumMember values are the lowercase wire strings for each member. Keep them
            /// stable, because peers match on the text and not on the numeric value.
            /// </summary>
            [EnumMember(Value = "character")]
            Character,
            [EnumMember(Value = "word")]
            Word
        }

        /// <summary>
        /// The first member, Compare, is value 0. It is the default when comment_options is unset
        /// or missing. PreserveAcceptedComments only matters when this is Hide.
        /// </summary>
        public enum CommentOptionsType
        {
            [EnumMember(Value = "compare")]
            Compare,
            [EnumMember(Value = "both")]
            Both,
            [EnumMember(Value = "original")]
            Original,
            [EnumMember(Value = "modified")]
            Modified,
            [EnumMember(Value = "hide")]
            Hide
        }
    }
}
