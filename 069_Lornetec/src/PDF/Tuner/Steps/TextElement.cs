/*
 * A parsed integer paired with the bounding box of its text element.
 */
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Tuner.Steps;

public record struct TextElement(Rectangle BBox, int Value);
