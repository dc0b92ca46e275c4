/*
 * Byte-backed enum whose members take implicit values 0 to 4, None first.
 */
namespace Lornetec.Docx.Layout.Engine;

internal enum KinsokuLanguage : byte
{
    None,

    Japanese,

    Korean,

    ChineseSimplified,

    ChineseTraditional,
}
