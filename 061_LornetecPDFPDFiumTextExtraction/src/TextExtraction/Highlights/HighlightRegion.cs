using System;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

public abstract class HighlightRegion
{
    public abstract Rectangle UnrotatedRectangle { get; }
    public abstract float TransformationAngle { get; }

    public Subpath Region
    {
        get
        {
            // Angles below 1e-3 in magnitude, for example 0.0005, return the plain rectangle and
            // skip the rotation transform.
            if (Math.Abs(TransformationAngle) < 1e-3)
            {
                return SubpathBuilder.CreateRectangle(UnrotatedRectangle);
            }

            return AffineTransform.RotationBy(TransformationAngle) * SubpathBuilder.CreateRectangle(UnrotatedRectangle);
        }
    }

    protected HighlightRegion()
    {
    }
}
