/*
 * Describes how a redline marks deletions, insertions and moves: a color and a text decoration for
 * each of the four kinds of change, plus where a revision line goes. The three nested enums map
 * their members to lowercase wire strings through EnumMember, and the constructor fills in the
 * default look.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.CompareMessaging.Messages
{
    [Serializable]
    [DataContract]
    public class RedlineMarkupCustomizations
    {
        [DataMember(Name = "deletion_color")]
        public TextColor DeletionColor { get; set; }

        [DataMember(Name = "insertion_color")]
        public TextColor InsertionColor { get; set; }

        [DataMember(Name = "move_from_color")]
        public TextColor MoveFromColor { get; set; }

        [DataMember(Name = "move_to_color")]
        public TextColor MoveToColor { get; set; }

        [DataMember(Name = "deletion_decoration")]
        public TextDecoration DeletionDecoration { get; set; }

        [DataMember(Name = "insertion_decoration")]
        public TextDecoration InsertionDecoration { get; set; }

        [DataMember(Name = "move_from_decoration")]
        public TextDecoration MoveFromDecoration { get; set; }

        [DataMember(Name = "move_to_decoration")]
        public TextDecoration MoveToDecoration { get; set; }

        /// <summary>
        /// The constructor leaves this unset, so a new instance has RevisionLine.None, the enum's
        /// zero value.
        /// </summary>
        [DataMember(Name = "revision_line_position")]
        public RevisionLine RevisionLinePosition { get; set; }

        /// <summary>
        /// DataContract serializers write and accept the EnumMember values, not the member names,
        /// so renaming a member keeps its wire string but changing a Value changes what messages
        /// must contain; None is first and so is the zero value.
        /// </summary>
        public enum TextColor
        {
            [EnumMember(Value = "none")] None,
            [EnumMember(Value = "auto")] Auto,
            [EnumMember(Value = "black")] Black,
            [EnumMember(Value = "blue")] Blue,
            [EnumMember(Value = "turquoise")] Turquoise,
            [EnumMember(Value = "bright_green")] BrightGreen,
            [EnumMember(Value = "bright_mint")] BrightMint,
            [EnumMember(Value = "pink")] Pink,
            [EnumMember(Value = "pastel_indigo")] PastelIndigo,
            [EnumMember(Value = "red")] Red,
            [EnumMember(Value = "yellow")] Yellow,
            [EnumMember(Value = "bright_yellow")] BrightYellow,
            [EnumMember(Value = "white")] White,
            [EnumMember(Value = "dark_blue")] DarkBlue,
            [EnumMember(Value = "teal")] Teal,
            [EnumMember(Value = "green")] Green,
            [EnumMember(Value = "violet")] Violet,
            [EnumMember(Value = "dark_red")] DarkRed,
            [EnumMember(Value = "dark_yellow")] DarkYellow,
            [EnumMember(Value = "gray50")] Gray50,
            [EnumMember(Value = "gray25")] Gray25,
            [EnumMember(Value = "classic_blue")] ClassicBlue,
            [EnumMember(Value = "classic_red")] ClassicRed,
            [EnumMember(Value = "classic_green")] ClassicGreen,
            [EnumMember(Value = "leaf_green")] LeafGreen,
            [EnumMember(Value = "vintage_green")] VintageGreen,
        }

        /// <summary>
        /// None is first here too, so an unassigned decoration means no decoration.
        /// </summary>
        public enum TextDecoration
        {
            [EnumMember(Value = "none")] None,
            [EnumMember(Value = "bold")] Bold,
            [EnumMember(Value = "italic")] Italic,
            [EnumMember(Value = "underline")] Underline,
            [EnumMember(Value = "double_underline")] DoubleUnderline,
            [EnumMember(Value = "strikethrough")] Strikethrough,
            [EnumMember(Value = "double_strikethrough")] DoubleStrikethrough,
        }

        public enum RevisionLine
        {
            [EnumMember(Value = "none")] None,
            [EnumMember(Value = "left")] Left,
            [EnumMember(Value = "right")] Right,
        }

        /// <summary>
        /// DataContractSerializer creates objects without running constructors, so these defaults
        /// apply to instances built in code; a deserialized message that omits a member gets that
        /// enum's zero value, None.
        /// </summary>
        public RedlineMarkupCustomizations()
        {
            // Default to the current behaviour.
            DeletionColor = TextColor.Red;
            InsertionColor = TextColor.Blue;
            // Both ends of a move share Green, and the decorations below tell them apart: double
            // strikethrough on the source and double underline on the destination.
            MoveFromColor = TextColor.Green;
            MoveToColor = TextColor.Green;
            DeletionDecoration = TextDecoration.Strikethrough;
            InsertionDecoration = TextDecoration.Underline;
            MoveFromDecoration = TextDecoration.DoubleStrikethrough;
            MoveToDecoration = TextDecoration.DoubleUnderline;
        }
    }
}
