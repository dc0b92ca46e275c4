namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    ///     ST_Shd.ST_Shd_Nil (Nil Shading Pattern)
    ///     ST_Shd.ST_Shd_Clear (Clear Shading Pattern)
    ///     ST_Shd.ST_Shd_Solid (Solid Shading Pattern)
    ///     ST_Shd.ST_Shd_HorzStripe (Horizontal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_VertStripe (Vertical Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_ReverseDiagStripe (Reverse Diagonal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_DiagStripe (Diagonal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_HorzCross (Horizontal Cross Shading Pattern)
    ///     ST_Shd.ST_Shd_DiagCross (Diagonal Cross Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinHorzStripe (Thin Horizontal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinVertStripe (Thin Vertical Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinReverseDiagStripe (Thin Reverse Diagonal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinDiagStripe (Thin Diagonal Stripe Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinHorzCross (Thin Horizontal Cross Shading Pattern)
    ///     ST_Shd.ST_Shd_ThinDiagCross (Thin Diagonal Cross Shading Pattern)
    ///     ST_Shd.ST_Shd_Pct5 (5 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct10 (10 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct12 (12 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct15 (15 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct20 (20 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct25 (25 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct30 (30 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct35 (35 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct37 (37 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct40 (40 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct45 (45 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct50 (50 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct55 (55 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct60 (60 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct62 (62 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct65 (65 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct70 (70 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct75 (75 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct80 (80 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct85 (85 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct87 (87 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct90 (90 Percent Shading)
    ///     ST_Shd.ST_Shd_Pct95 (95 Percent Shading)
    /// </summary>
    public enum ShadingValue
    {
        /// <summary>
        /// Underlying integers follow declaration order, not the percentages in the names: Pct5 is
        /// 15 and Pct95 is 37. Inserting or reordering members shifts every later value, so any
        /// stored or cast integers would change meaning. Map by name to and from XML, never by
        /// number.
        /// </summary>
        Nil,
        Clear,
        Solid,
        HorzStripe,
        VertStripe,
        ReverseDiagStripe,
        DiagStripe,
        HorzCross,
        DiagCross,
        ThinHorzStripe,
        ThinVertStripe,
        ThinReverseDiagStripe,
        ThinDiagStripe,
        ThinHorzCross,
        ThinDiagCross,
        Pct5,
        Pct10,
        Pct12,
        Pct15,
        Pct20,
        Pct25,
        Pct30,
        Pct35,
        Pct37,
        Pct40,
        Pct45,
        Pct50,
        Pct55,
        Pct60,
        Pct62,
        Pct65,
        Pct70,
        Pct75,
        Pct80,
        Pct85,
        Pct87,
        Pct90,
        Pct95,
    }
}
