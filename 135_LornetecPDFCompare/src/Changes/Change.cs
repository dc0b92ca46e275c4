using System;
using System.Runtime.Serialization;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Classification;
using Newtonsoft.Json;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.PDF.Compare.Highlights;

#nullable enable

namespace Lornetec.PDF.Compare.Changes
{
    /// <summary>
    /// Serialized through DataContract names, so renaming a DataMember Name changes the JSON schema
    /// that readers depend on.
    /// </summary>
    [DataContract]
    [Serializable]
    public class Change
    {
        /// <summary>
        /// Determines the type of modification that occurred between a ChangeSet's subject document pair.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum ChangeKind
        {
            /// <summary>
            /// The EnumMember values are the strings written to JSON, so changing one breaks
            /// existing readers.
            /// </summary>
            [EnumMember(Value = "match")]
            Match,
            [EnumMember(Value = "delete")]
            Delete,
            [EnumMember(Value = "insert")]
            Insert,
            [EnumMember(Value = "replace")]
            Replace,
            [EnumMember(Value = "ignore")]
            IgnoredChange,
            [EnumMember(Value = "move")]
            Move,
        }

        /// <summary>
        /// Determines the type of modification represented by a ChangeSet.
        /// </summary>
        [DataMember(Name = "kind", EmitDefaultValue = true, IsRequired = true, Order = 0)]
        public ChangeKind Kind { get; private set; }

        /// <summary>
        /// A delete and an insert sharing a non-empty MoveId form the cut and paste halves of one
        /// move.
        /// </summary>
        [DataMember(Name = "moveId", EmitDefaultValue = false, IsRequired = false, Order = 1)]
        public string? MoveId { get; private set; }

        /// <summary>
        /// The character data for the document pair's left subject. This field's value will be null for changes of kind INSERT.
        /// </summary>
#nullable disable
        [DataMember(Name = "leftText", EmitDefaultValue = false, IsRequired = false, Order = 2)]
        public string LeftText { get; private set; }

        /// <summary>
        /// The character data for the document pair's right subject. This field's value will be null for changes of kind DELETE.
        /// </summary>
        [DataMember(Name = "rightText", EmitDefaultValue = false, IsRequired = false, Order = 3)]
        public string RightText { get; private set; }

#nullable enable
        /// <summary>
        /// The character data for the document pair's subjects.
        /// This field's value will only be not null for changes of kind MATCH.
        /// </summary>
        [DataMember(Name = "text", EmitDefaultValue = false, IsRequired = false, Order = 4)]
#nullable disable
        public string Text { get; private set; }
    #nullable enable
        /// <summary>
        /// A bounding box enumeration specific to the left document of a comparison.
        /// This field's value will only be null for changes of kind INSERT.
        /// </summary>
        [DataMember(Name = "leftRegion", EmitDefaultValue = false, IsRequired = false, Order = 5)]
#nullable disable
        public RegionInformation LeftRegion { get; private set; }

    #nullable enable
        /// <summary>
        /// A bounding box enumeration specific to the right document of a comparison.
        /// This field's value will only be null for changes of kind DELETE.
        /// </summary>
        [DataMember(Name = "rightRegion", EmitDefaultValue = false, IsRequired = false, Order = 6)]
#nullable disable
        public RegionInformation RightRegion { get; private set; }

        /// <summary>
        /// Metadata that represents differences in font, color and size.
        /// </summary>
    #nullable enable
        [DataMember(Name = "stylesInfo", EmitDefaultValue = false, IsRequired = false, Order = 7)]
        public StylesInfo? StylesInfo { get; private set; }

        [DataMember(Name = "deletionMark", EmitDefaultValue = false, IsRequired = false, Order = 8)]
        public DeletionMark? DeletionMark { get; private set; }
        [DataMember(Name = "insertionMark", EmitDefaultValue = false, IsRequired = false, Order = 9)]
        public InsertionMark? InsertionMark { get; private set; }

        /// <summary>
        /// Additional properties used for viewer rendering.
        /// </summary>
        [DataMember(Name = "viewerProperties", EmitDefaultValue = false, IsRequired = false, Order = 10)]
        public ViewerProperties? ViewerProperties { get; private set; }

        /// <summary>
        /// Newtonsoft calls these ShouldSerialize methods by name: a match writes only "text",
        /// other kinds write only "leftText" and "rightText".
        /// </summary>
        public bool ShouldSerializeLeftText()
        {
            return Kind != ChangeKind.Match;
        }

        public bool ShouldSerializeRightText()
        {
            return Kind != ChangeKind.Match;
        }

        public bool ShouldSerializeText()
        {
            return Kind == ChangeKind.Match;
        }

        /// <summary>
        /// A convenience property for identifying changes of kind MATCH.
        /// </summary>
        [IgnoreDataMember]
        public bool IsMatch => Kind == ChangeKind.Match;

        /// <summary>
        /// A convenience property for identifying changes of kind INSERT.
        /// </summary>
        [IgnoreDataMember]
        public bool IsInsert => Kind == ChangeKind.Insert;

        /// <summary>
        /// A convenience property for identifying changes of kind DELETE.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDelete => Kind == ChangeKind.Delete;

        /// <summary>
        /// A convenience property for identifying changes of kind REPLACE.
        /// </summary>
        [IgnoreDataMember]
        public bool IsReplace => Kind == ChangeKind.Replace;

        /// <summary>
        /// A convenience property for identifying changes of kind IGNORED_CHANGE.
        /// </summary>
        [IgnoreDataMember]
        public bool IsIgnored => Kind == ChangeKind.IgnoredChange;

        /// <summary>
        /// These convenience properties treat an empty MoveId the same as null.
        /// </summary>
        [IgnoreDataMember]
        public bool IsMoveLinkedDelIns => !string.IsNullOrEmpty(MoveId) && (Kind == ChangeKind.Delete || Kind == ChangeKind.Insert);
        [IgnoreDataMember]
        public bool IsCut => !string.IsNullOrEmpty(MoveId) && Kind == ChangeKind.Delete;
        [IgnoreDataMember]
        public bool IsPaste => !string.IsNullOrEmpty(MoveId) && Kind == ChangeKind.Insert;

        /// <summary>
        /// For a match, rightText is dropped and leftText is stored as Text. A null
        /// viewerProperties falls back to the shared defaults.
        /// </summary>
        public Change(ChangeKind kind, string leftText, string rightText, RegionInformation leftRegion, RegionInformation rightRegion, StylesInfo? stylesInfo = null, DeletionMark? deletionMark = null, InsertionMark? insertionMark = null, string? moveId = null, ViewerProperties? viewerProperties = null)
        {
            Kind = kind;
            LeftRegion = leftRegion;
            RightRegion = rightRegion;
            StylesInfo = stylesInfo;
            DeletionMark = deletionMark;
            InsertionMark = insertionMark;
            ViewerProperties = viewerProperties ?? Changes.ViewerProperties.Defaults;

            if (Kind == ChangeKind.Match)
            {
                Text = leftText;
            }
            else
            {
                LeftText = leftText;
                RightText = rightText;
            }

            MoveId = moveId;
            // Runs after MoveId is set because the region checks exempt move-linked deletes and
            // inserts.
            VerifyDataSanity();
        }

        /// <summary>
        /// Callers can read the text of either side without checking for a match first.
        /// </summary>
        public string? EffectiveLeftText => Kind == ChangeKind.Match ? Text : LeftText;

        public string? EffectiveRightText => Kind == ChangeKind.Match ? Text : RightText;

        private Change WithKind(ChangeKind changeKind)
        {
            // A shallow copy, so regions, marks and styles stay shared with the source change. The
            // copy skips VerifyDataSanity.
            var changeAsIgnored = (Change)MemberwiseClone();
            changeAsIgnored.Kind = changeKind;

            return changeAsIgnored;
        }

        public Change AsIgnored()
        {
            return WithKind(ChangeKind.IgnoredChange);
        }

        public Change AsDelete()
        {
            var change = WithKind(ChangeKind.Delete);
            // The plain delete must not still pair with the insert of the move.
            change.MoveId = null; //clear move info
            return change;
        }

        public Change AsInsert()
        {
            var change = WithKind(ChangeKind.Insert);
            change.MoveId = null; //clear move info
            return change;
        }

        public void UpdateStyleDiff(StylesInfo? stylesInfo)
        {
            StylesInfo = stylesInfo;
        }

        private void VerifyDataSanity()
        {
#nullable disable
            // Match and ignored changes skip these checks, so they may carry empty text.
            if (Kind != ChangeKind.Match && Kind != ChangeKind.IgnoredChange)
            {
                // Empty strings become null, so "" counts as no text on that side.
                if (LeftText != null && LeftText.Length == 0)
                {
                    LeftText = null;
                }
                if (RightText != null && RightText.Length == 0)
                {
                    RightText = null;
                }
                if (LeftText == null && RightText == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(RightText), "A change can't have no left or right text.");
                }

                // Text and region must both be present or both absent on a side. Move halves are
                // exempt from this.
                if (LeftText == null != (LeftRegion == null) && !IsMoveLinkedDelIns)
                {
                    throw new ArgumentOutOfRangeException(nameof(LeftRegion), "A left region should be provided if left text is provided.");
                }
                if (RightText == null != (RightRegion == null) && !IsMoveLinkedDelIns)
                {
                    throw new ArgumentOutOfRangeException(nameof(RightRegion), "A right region should be provided if right text is provided.");
                }
            }
#nullable enable

            switch (Kind)
            {
                case ChangeKind.Delete:
                    if (RightText != null)
                    {
                        throw new ArgumentOutOfRangeException(nameof(RightText), "A Delete change cannot have right text.");
                    }
                    break;
                case ChangeKind.Insert:
                    if (LeftText != null)
                    {
                        throw new ArgumentOutOfRangeException(nameof(LeftText), "An Insert change cannot have left text.");
                    }
                    break;

                case ChangeKind.IgnoredChange:
                case ChangeKind.Match:
                case ChangeKind.Replace:
                    break;
            }
        }

        public void UpdateDeletionMark(DeletionMark? deletionMark)
        {
            // A replace gets its deletion mark only once. A delete may replace its mark any number
            // of times.
            if (IsDelete || (IsReplace && DeletionMark == null))
            {
                //pass
            }
            else { throw new InvalidOperationException("you can do this ONLY for deletes"); }

            DeletionMark = deletionMark;
        }
        public void UpdateInsertionMark(InsertionMark? insertionMark)
        {
            // The same rule applies to insertion marks: an insert may replace its mark, a replace
            // may set it only once.
            if (IsInsert || (IsReplace && InsertionMark == null))
            {
                //pass
            }
            else { throw new InvalidOperationException("you can do this ONLY for deletes"); }

            InsertionMark = insertionMark;
        }

        /// <summary>
        /// These setters bypass VerifyDataSanity, so the text-and-region pairing is not rechecked.
        /// </summary>
        public void ShittySetLeftRegion(RegionInformation leftRegion)
        {
            LeftRegion = leftRegion;
        }
        public void ShittySetRightRegion(RegionInformation rightRegion)
        {
            RightRegion = rightRegion;
        }
        /// <summary>
        /// Serializes with Newtonsoft, so the ShouldSerialize rules shape this string.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
