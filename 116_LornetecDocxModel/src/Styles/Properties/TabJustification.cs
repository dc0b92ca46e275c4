namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    ///     ST_TabJc.ST_TabJc_Clear (Clear Existing Tab Stop at Position): Clear any existing tab stop defined directly or indirectly by
    ///     any previous level of paragraph formatting
    ///     ST_TabJc.ST_TabJc_Left (Left Aligned Tab Stop): Left aligned text tab, aligned forward (to the right) from the tab stop
    ///     position as it inherits the existing tab type (clear, left, right, center, bar, decimal, num, or start/end)
    ///     ST_TabJc.ST_TabJc_Start (Start Aligned Tab Stop): Left (in left-to-right text) or right (in right-to-left text) aligned
    ///     text tab
    ///     ST_TabJc.ST_TabJc_Center (Center Aligned Tab Stop): Center aligned text tab, such that the text is centered on the
    ///     tab stop position, as it inherits the existing tab type (clear, left, right, center, bar, decimal, num, or
    ///     start/end)
    ///     ST_TabJc.ST_TabJc_Right (Right Aligned Tab Stop): Right aligned text tab, aligned back (to the left) from the tab
    ///     stop position as it inherits the existing tab type (clear, left, right, center, bar, decimal, num, or start/end)
    ///     ST_TabJc.ST_TabJc_End (End Aligned Tab Stop): Right (in left-to-right text) or left (in right-to-left text) aligned
    ///     text tab
    ///     ST_TabJc.ST_TabJc_Decimal (Decimal Tab Stop): Center aligned text tab based on on decimal character for language of
    ///     paragraph
    ///     ST_TabJc.ST_TabJc_Bar (Bar Tab Stop): Vertical line aligned at tab stop
    ///     ST_TabJc.ST_TabJc_Num (Number Aligned Tab Stop): Center aligned text tab based on whether the text has any numbers,
    ///     if neither then right-aligned
    /// </summary>
    public enum TabJustification
    {
        /// <summary>
        /// Declaration order differs from the summary: Left and Right come after Num, so Left is 7
        /// and Right is 8, while Start is 1 and End is 3. Left and Right sit beside Start and End
        /// as separate members; the summary treats Start and End as the direction-aware forms of
        /// left and right alignment. Keep new members at the end so existing integer values do not
        /// shift.
        /// </summary>
        Clear,
        Start,
        Center,
        End,
        Decimal,
        Bar,
        Num,
        Left,
        Right
    }
}
