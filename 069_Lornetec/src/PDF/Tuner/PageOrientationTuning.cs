/*
 * Two-value switch, None or RemovePageRotation, selecting how page rotation is handled.
 */
namespace Lornetec.PDF.Tuner;

public enum PageOrientationTuning
{
    None,
    RemovePageRotation
}
