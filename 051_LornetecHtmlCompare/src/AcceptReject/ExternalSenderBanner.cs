using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lornetec.Html.Model.Elements;
namespace Lornetec.Html.Compare.AcceptReject
{

    /// A warning a mail gateway writes into a body when the message came from outside the organisation.
    internal static partial class ExternalSenderBanner
    {
        private static readonly System.Collections.Generic.HashSet<string> Blocks =
            new(System.StringComparer.Ordinal) { "p", "div", "table", "ul", "ol" };

        /// True when the block at the index is such a warning: its text is short and names an external sender, and
        /// it is a table, or a div or paragraph holding at most one block with text that is either styled with a
        /// background or border or starts with an upper-case caption.
        public static bool Is(System.Collections.Generic.List<HtmlElement> elements, int index)
        {
            // Only elements with a recognised block tag are considered.
            if (BodyBlocks.TagOf(elements[index]) is not { } element)
            {
                return false;
            }
            string text = BodyBlocks.TextOf(elements, index);
            // Text longer than 600 characters is treated as message content rather than a warning.
            if (text.Length == 0 || text.Length > 600 || !PhraseA().IsMatch(text))
            {
                return false;
            }
            // A table naming an external sender is accepted without any style or caption check.
            if (element == "table")
            {
                return true;
            }
            if (element is not ("div" or "p"))
            {
                return false;
            }
            // More than one child block with text suggests real content wrapped together with the
            // warning.
            if (BodyBlocks.Children(elements, index).Count(child => Blocks.Contains(BodyBlocks.TagOf(elements[child]) ?? string.Empty)
                && BodyBlocks.TextOf(elements, child).Length > 0) > 1)
            {
                return false;
            }
            return BackgroundColor().IsMatch(elements[index].Attributes["style"] ?? string.Empty) || Caption().IsMatch(text);
        }

        [GeneratedRegex("outside (of )?(the |your |our )?organi[sz]ation|external (sender|e-?mail|source|party|message)|from an external|not from (the |our )?organi[sz]ation", RegexOptions.IgnoreCase)]
        private static partial Regex PhraseA();

        /// <summary>
        /// Matches an upper-case caption of at least four characters ending in "]", ":" or "!",
        /// optionally opened by "["; for example "[EXTERNAL]" or "CAUTION:".
        /// </summary>
        [GeneratedRegex(@"^\[?[A-Z][A-Z ]{3,}[\]:!]")]
        private static partial Regex Caption();

        /// <summary>
        /// Any background property or a border not set to none counts as banner styling.
        /// </summary>
        [GeneratedRegex("background|border(?!\\s*:\\s*none)", RegexOptions.IgnoreCase)]
        private static partial Regex BackgroundColor();
    }
}
