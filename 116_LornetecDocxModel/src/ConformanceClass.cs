namespace Lornetec.Docx.Model;

/// <summary>
/// The numeric values are explicit, so reordering the members does not change any stored values.
/// </summary>
public enum ConformanceClass
{
    // Any Ecma document that conforms to ISO/IEC 29500-1
    Strict = 0,

    // An Ecma document originally defined in ISO/IEC 29500-4
    Transitional = 1
}
