/*
 * Declares the engine's enums. None of them sets explicit values, so members number from zero in
 * declared order. The first member (Header, BehindText, HeaderFooter, Complete, FitsOutright,
 * None) is what an unset field holds.
 */
namespace Lornetec.Docx.Layout.Engine;

internal enum FloatStoryKind
{
    Header,
    Footer,
}

public enum FloatingLayer
{
    BehindText,
    InFrontOfText,
}

public enum FloatingStory
{
    HeaderFooter,
    Body,
}

internal enum FragmentOutcome
{
    Complete,
    Partial,
    Empty,
}

internal enum JustifyFitOutcome
{
    FitsOutright,
    NotJustifyEligible,
    WrappedNoWhitespace,
    KeptWpJustification,
    WrappedByCap,
    WrappedByComparison,
    KeptByCompression,
    KeptByHangingPunctuation,
}

internal enum PageTopSpacingBefore
{
    None,
    Suppress,
    Charge,
}
