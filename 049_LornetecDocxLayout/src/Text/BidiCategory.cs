namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// IsL1Resettable is a superset of IsRemovedByX9: it adds WS and the isolate controls, which X9
/// keeps. B and S appear in neither and are reset separately by ApplyL1.
/// </summary>
internal static class BidiCategory
{
    /// <summary>The L1-resettable original classes: whitespace and the
    /// explicit formatting controls, isolate initiators and PDI included.</summary>
    public static bool IsL1Resettable(BidiClass c) => c is
        BidiClass.BN or BidiClass.WS
        or BidiClass.LRE or BidiClass.LRO or BidiClass.RLE or BidiClass.RLO or BidiClass.PDF
        or BidiClass.LRI or BidiClass.RLI or BidiClass.FSI or BidiClass.PDI;

    /// <summary>Rule X9: removed by the explicit-level pass.</summary>
    public static bool IsRemovedByX9(BidiClass c) => c is
        BidiClass.BN
        or BidiClass.RLE or BidiClass.LRE or BidiClass.RLO or BidiClass.LRO or BidiClass.PDF;

    /// <summary>Isolate initiators: LRI, RLI and FSI.</summary>
    public static bool IsIsolateInitiator(BidiClass c) => c is
        BidiClass.LRI or BidiClass.RLI or BidiClass.FSI;

    /// <summary>NI — neutral or isolate, the W7/N1/N2 "other neutrals" group.</summary>
    public static bool IsNeutralOrIsolate(BidiClass c) => c is
        BidiClass.B or BidiClass.S or BidiClass.WS or BidiClass.ON
        or BidiClass.LRI or BidiClass.RLI or BidiClass.FSI or BidiClass.PDI;
}
