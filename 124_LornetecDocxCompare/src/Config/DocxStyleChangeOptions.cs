/*
 * Holds four show-or-hide settings for categories of style change, as an immutable record that
 * serialises to JSON with camel-cased property names. The boolean constructor maps true to Show
 * and false to Hide for each category. AllHidden reports true only when all four are Hide, as they
 * are for Hidden.
 */
#nullable disable

namespace Lornetec.Docx.Compare.Config
{
    [System.Serializable]
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed record DocxStyleChangeOptions
    {
        /// <summary>
        /// Only TextStyling is set explicitly; the other three keep the default value of
        /// StyleChangeState.
        /// </summary>
        public DocxStyleChangeOptions()
        {
            TextStyling = StyleChangeState.Show;
        }

        public DocxStyleChangeOptions(
            bool fontChangesFlag,
            bool textStylingFlag,
            bool layoutChangesFlag,
            bool miscellaneousFlag)
        {
            TextStyling = StyleChangeState.Show;

            FontChanges = FromBoolean(fontChangesFlag);
            TextStyling = FromBoolean(textStylingFlag);
            LayoutChanges = FromBoolean(layoutChangesFlag);
            Miscellaneous = FromBoolean(miscellaneousFlag);
        }

        public StyleChangeState FontChanges { get; init; }
        public StyleChangeState TextStyling { get; init; }
        public StyleChangeState LayoutChanges { get; init; }
        public StyleChangeState Miscellaneous { get; init; }

        /// <summary>
        /// Both presets build a new instance on every access, so callers should not rely on
        /// reference equality; record equality compares the four values.
        /// </summary>
        public static DocxStyleChangeOptions Default => new DocxStyleChangeOptions();
        public static DocxStyleChangeOptions Hidden => new DocxStyleChangeOptions(
                fontChangesFlag: false, textStylingFlag: false, layoutChangesFlag: false, miscellaneousFlag: false);

        private static StyleChangeState FromBoolean(bool flag)
        {
            return flag
                ? StyleChangeState.Show
                : StyleChangeState.Hide;
        }

        /// <summary>
        /// Returns true if none of the style change options are visible.
        /// </summary>
        public bool AllHidden()
        {
            return FontChanges == StyleChangeState.Hide
                && TextStyling == StyleChangeState.Hide
                && LayoutChanges == StyleChangeState.Hide
                && Miscellaneous == StyleChangeState.Hide;
        }
    }
}
