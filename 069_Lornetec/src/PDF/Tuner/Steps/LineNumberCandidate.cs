/*
 * A merged number: its parsed value, its combined bounding box and the text elements that make it
 * up.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Tuner.Steps;

public record struct LineNumberCandidate(
    int Value,
    Rectangle MergedBBox,
    List<TextElement> Elements);
