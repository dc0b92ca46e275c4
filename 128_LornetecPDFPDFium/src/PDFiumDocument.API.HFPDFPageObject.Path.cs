using System;
using System.Collections;
using System.Collections.Generic;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Microsoft.Win32.SafeHandles;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Enumerates the subpaths of a Path Object in a PDFDocument, I.e. a path of vector graphics.
            /// </summary>
            public static IEnumerable<Subpath> EnumerateSubpaths(HFPDFPageObject.Path hFPDFPageObjectPath, AffineTransform changeOfBasis)
            {
                // Points arrive in native order, with Bezier control points as three consecutive
                // entries of one segment type.
                var fPDFPoints = FPDFPath_GetPoints(hFPDFPageObjectPath);
                // isOpened is true only once a line or curve has been added after the last move,
                // so a lone move never yields a subpath.
                var isOpened = false;

                // These exist for clarity.
                var destBuilder = MutableSubpathBuilder.StartAt(Point.Zero);
                // currPoint holds the previous converted point so a segment with no preceding move
                // starts from where the last point ended.
                var currPoint = Point.Zero;
                var convertedPoints = new List<Point>();

                foreach (var fPDFPoint in fPDFPoints)
                {
                    var convertedPoint = changeOfBasis * new Point(fPDFPoint.X, fPDFPoint.Y);

                    switch (fPDFPoint.FPDF_SEGMENT_TYPE)
                    {
                        case PathSegmentType.FPDF_SEGMENT_LINETO:
                        {
                            if (!isOpened)
                            {
                                // Starting from currPoint lets a line drawn right after a closed
                                // subpath begin at the last point instead of the origin.
                                destBuilder.ResetTo(currPoint);
                                isOpened = true;
                            }

                            destBuilder.Line(convertedPoint);
                            break;
                        }
                        case PathSegmentType.FPDF_SEGMENT_BEZIERTO:
                        {
                            convertedPoints.Add(convertedPoint);
                            // Curve points are buffered until three have arrived; a trailing group
                            // of one or two is dropped.
                            if (convertedPoints.Count == 3)
                            {
                                if (!isOpened)
                                {
                                    destBuilder.ResetTo(currPoint);
                                    isOpened = true;
                                }

                                destBuilder.Bezier(
                                    convertedPoints[0],
                                    convertedPoints[1],
                                    convertedPoints[2]);
                                convertedPoints.Clear();
                            }

                            break;
                        }
                        // Unknown segment types are treated like a move, so they end any open
                        // subpath and start a new one at this point.
                        case PathSegmentType.FPDF_SEGMENT_MOVETO:
                        default:
                        {
                            if (isOpened)
                            {
                                // We were trying to draw a subpath, but it
                                // wasn't closed. Emit the subpath and start
                                // anew.
                                yield return destBuilder.Finish(closeSubpath: false);
                            }

                            destBuilder.ResetTo(convertedPoint);
                            break;
                        }
                    }

                    // A close flag on a move point is ignored because isOpened is false at that
                    // time.
                    if (fPDFPoint.SegmentShouldBeClosed != 0 && isOpened)
                    {
                        // Note that this is CLOSING the subpath. Whereas other
                        // segments might not be closing the subpath if they are
                        // not closing anything themselves.
                        yield return destBuilder.Finish(closeSubpath: true);
                        isOpened = false;
                    }

                    // Intermediate Bezier control points are not drawn-to points, so they do not
                    // move currPoint.
                    if (fPDFPoint.FPDF_SEGMENT_TYPE != PathSegmentType.FPDF_SEGMENT_BEZIERTO || convertedPoints.Count == 0)
                    {
                        currPoint = convertedPoint;
                    }
                }

                // An unclosed subpath at the end of the points is still yielded, marked open.
                if (isOpened)
                {
                    yield return destBuilder.Finish(closeSubpath: false);
                }
            }
        }
    }
}
