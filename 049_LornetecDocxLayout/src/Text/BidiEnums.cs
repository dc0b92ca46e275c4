/*
 * Byte-backed bidirectional enums, one byte per value. BidiClass lists 23 classes named as the
 * Unicode bidi classes, with L as zero.
 */
namespace Lornetec.Docx.Layout.Text;

internal enum BidiBracketType : byte
{
    None,
    Open,
    Close,
}

internal enum BidiClass : byte
{
    L,
    R,
    AL,
    EN,
    ES,
    ET,
    AN,
    CS,
    NSM,
    BN,
    B,
    S,
    WS,
    ON,
    LRE,
    LRO,
    RLE,
    RLO,
    PDF,
    LRI,
    RLI,
    FSI,
    PDI,
}
