/*
 * Two-value switch, None or RemoveLineNumbers, selecting how line numbers are handled.
 */
namespace Lornetec.PDF.Tuner;

public enum LineNumberTuning
{
    None,
    RemoveLineNumbers
}
