/*
 * Adds to the same partial class the category keys and a run of supported-on keys, each a const
 * string equal to its own identifier through nameof. Because all parts form one class, no name
 * here may repeat one in the Desktop or Feature parts, and callers reach every key through the
 * single type name.
 */
namespace Lornetec.CompareTool.AdminTemplates.Keys;

/// <summary>
/// Category and supported-version keys of the Lornetec Admin Templates.
/// </summary>
public static partial class ElraVanLegalKeys
{
    /// <summary>
    /// The value is "Desktop". The Desktop_ prefix on keys in the Desktop part is separate literal
    /// text and is not built from this constant.
    /// </summary>
    public const string Desktop = nameof(Desktop);
    public const string Feature = nameof(Feature);

    /// <summary>
    /// These keys are declared in ascending numeric order, but their values are strings. Ordinal
    /// sorting puts "SupportedOn_Desktop_2_10" before "SupportedOn_Desktop_2_7", because the
    /// character 1 sorts before 7.
    /// </summary>
    public const string SupportedOn_Desktop_2_7 =
        nameof(SupportedOn_Desktop_2_7);
    public const string SupportedOn_Desktop_2_8 =
        nameof(SupportedOn_Desktop_2_8);
    public const string SupportedOn_Desktop_2_9 =
        nameof(SupportedOn_Desktop_2_9);
    public const string SupportedOn_Desktop_2_10 =
        nameof(SupportedOn_Desktop_2_10);
    public const string SupportedOn_Desktop_2_11 =
        nameof(SupportedOn_Desktop_2_11);
    public const string SupportedOn_Desktop_2_12 =
        nameof(SupportedOn_Desktop_2_12);
    /// <summary>
    /// Digit groups are joined by underscores, and their count varies: two groups in
    /// SupportedOn_Desktop_2_12, three in SupportedOn_Desktop_2_13_1.
    /// </summary>
    public const string SupportedOn_Desktop_2_13_1 =
        nameof(SupportedOn_Desktop_2_13_1);
    public const string SupportedOn_Desktop_2_14 =
        nameof(SupportedOn_Desktop_2_14);
    public const string SupportedOn_Desktop_2_15 =
        nameof(SupportedOn_Desktop_2_15);
    public const string SupportedOn_Desktop_2_15_200 =
        nameof(SupportedOn_Desktop_2_15_200);
    public const string SupportedOn_Desktop_2_15_300 =
        nameof(SupportedOn_Desktop_2_15_300);
    /// <summary>
    /// The leading group jumps from 2 to 24 here. Numeric order still holds across the list:
    /// 2_15_300 comes before 24_7_0.
    /// </summary>
    public const string SupportedOn_Desktop_24_7_0 =
        nameof(SupportedOn_Desktop_24_7_0);
    public const string SupportedOn_Desktop_24_7_200 =
        nameof(SupportedOn_Desktop_24_7_200);
    public const string SupportedOn_Desktop_24_8_0 =
        nameof(SupportedOn_Desktop_24_8_0);
    public const string SupportedOn_Desktop_24_8_2 =
        nameof(SupportedOn_Desktop_24_8_2);
    public const string SupportedOn_Desktop_24_10 =
        nameof(SupportedOn_Desktop_24_10);
    public const string SupportedOn_Desktop_24_11_100 =
        nameof(SupportedOn_Desktop_24_11_100);
    public const string SupportedOn_Desktop_25_1_0 =
        nameof(SupportedOn_Desktop_25_1_0);
    public const string SupportedOn_Desktop_25_2_0 =
        nameof(SupportedOn_Desktop_25_2_0);
    public const string SupportedOn_Desktop_25_3_0 =
        nameof(SupportedOn_Desktop_25_3_0);
    public const string SupportedOn_Desktop_25_4_0 =
        nameof(SupportedOn_Desktop_25_4_0);
    public const string SupportedOn_Desktop_25_5_2 =
        nameof(SupportedOn_Desktop_25_5_2);
    public const string SupportedOn_Desktop_25_6_1 =
        nameof(SupportedOn_Desktop_25_6_1);
    public const string SupportedOn_Desktop_25_6_2 =
        nameof(SupportedOn_Desktop_25_6_2);
    public const string SupportedOn_Desktop_25_6_3 =
        nameof(SupportedOn_Desktop_25_6_3);
    public const string SupportedOn_Desktop_25_10_0 =
        nameof(SupportedOn_Desktop_25_10_0);
    public const string SupportedOn_Desktop_26_1_0 =
        nameof(SupportedOn_Desktop_26_1_0);
    public const string SupportedOn_Desktop_26_5_0 =
        nameof(SupportedOn_Desktop_26_5_0);
    public const string SupportedOn_Desktop_26_6_0 =
        nameof(SupportedOn_Desktop_26_6_0);
    public const string SupportedOn_Desktop_26_9_0 =
        nameof(SupportedOn_Desktop_26_9_0);
    public const string SupportedOn_Desktop_26_10_0 =
        nameof(SupportedOn_Desktop_26_10_0);
    public const string SupportedOn_Desktop_26_11_1 =
        nameof(SupportedOn_Desktop_26_11_1);
}
