/*
 * StyleChangeOutput is the serializable record of one style difference between a left and a right
 * document. It pairs a region on each side with a text span (TxtFrom, TxtTo) and one integer per
 * side for the style. Kind holds one of the two constants below. The DataMember names set the keys
 * the record has when serialized.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.PDF.Compare.Changes;

namespace Lornetec.PDF.Compare.StylesDiff
{
    [DataContract, Serializable]
    public class StyleChangeOutput
    {
        /// <summary>
        /// Only these two values for Kind are defined here; the property itself accepts any string.
        /// </summary>
        public const string KindReplaceIgnore = "style-replace-ignore";
        public const string KindReplace = "style-replace";

        [DataMember(Name = "kind")]
        public string Kind { get; set; }

        [DataMember(Name = "txtFrom")]
        public int TxtFrom { get; set; }

        [DataMember(Name = "txtTo")]
        public int TxtTo { get; set; }

        [DataMember(Name = "leftRegion")]
        public RegionInformation LeftRegion { get; set; }

        /// <summary>
        /// The styles are stored as integers, not as StyleOutput objects.
        /// </summary>
        [DataMember(Name = "leftStyle")]
        public int LeftStyle { get; set; }

        [DataMember(Name = "rightRegion")]
        public RegionInformation RightRegion { get; set; }

        [DataMember(Name = "rightStyle")]
        public int RightStyle { get; set; }

        public StyleChangeOutput() { }

        /// <summary>
        /// Parameter order differs from property order: regions first, then the text span, then the
        /// styles, with kind last. Positional callers must follow this order.
        /// </summary>
        public StyleChangeOutput(
            RegionInformation leftRegion,
            RegionInformation rightRegion,
            int txtFrom,
            int txtTo,
            int leftStyle,
            int rightStyle,
            string kind)
        {
            LeftRegion = leftRegion;
            RightRegion = rightRegion;
            TxtFrom = txtFrom;
            TxtTo = txtTo;
            LeftStyle = leftStyle;
            RightStyle = rightStyle;
            Kind = kind;
        }
    }
}
