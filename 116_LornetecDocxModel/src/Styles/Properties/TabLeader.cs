namespace Lornetec.Docx.Model.Styles.Properties
{

    /// <summary>
    ///     ST_TabTlc.ST_TabTlc_None (No Tab Leader)
    ///     ST_TabTlc.ST_TabTlc_Dot (Dotted Tab Leader)
    ///     ST_TabTlc.ST_TabTlc_Hyphen (Hyphenated Tab Leader)
    ///     ST_TabTlc.ST_TabTlc_Underscore (Single-Line Tab Leader)
    ///     ST_TabTlc.ST_TabTlc_Heavy (Heavy Single-Line Tab Leader)
    ///     ST_TabTlc.ST_TabTlc_MiddleDot (Middle Dot Tab Leader)
    /// </summary>
    public enum TabLeader
    {
        /// <summary>
        /// None is 0 and therefore the default value of an uninitialised field; keep it first so an
        /// unset leader means no leader.
        /// </summary>
        None,
        Dot,
        Hyphen,
        Underscore,
        Heavy,
        MiddleDot,
    }
}
