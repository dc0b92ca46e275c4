/*
 * Three merge contexts: within a style chain, across chains, direct styling.
 */
namespace Lornetec.Docx.Format.Styles;

public enum MergeStylePropertiesMethod
{
    WithinStyleChain,
    AcrossStyleChain,
    DirectStyling,
}
