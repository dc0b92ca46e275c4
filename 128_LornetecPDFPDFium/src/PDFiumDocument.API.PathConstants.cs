/*
 * PDFium-side fill mode, line join and line cap enums, with Convert overloads that map joins and
 * caps to and from the Common.Drawing enums of the same names, each member to its namesake. Fill
 * mode has no converter here.
 */
using System;
using Lornetec.PDF.Common.Drawing;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            public static class PathConstants
            {
                /// <summary>
                /// Values are implicit: NoFill is 0, Alternate is 1 and Winding is 2.
                /// </summary>
                public enum FillMode
                {
                    NoFill = 0,
                    Alternate,
                    Winding
                }

                public enum LineJoin
                {
                    Miter = 0,
                    Round,
                    Bevel
                }

                public enum LineCap
                {
                    Butt = 0,
                    Round,
                    Square
                }

                /// <summary>
                /// Inside this class, the nested LineJoin and LineCap hide the Common.Drawing
                /// types, so the shared enums must be written with their namespace prefix.
                /// </summary>
                public static LineJoin Convert(Common.Drawing.LineJoin lineJoin)
                {
                    // Any value not matched by the three arms, such as (Common.Drawing.LineJoin)7,
                    // throws ArgumentOutOfRangeException instead of falling back to a default.
                    return lineJoin switch
                    {
                        Common.Drawing.LineJoin.Miter => LineJoin.Miter,
                        Common.Drawing.LineJoin.Round => LineJoin.Round,
                        Common.Drawing.LineJoin.Bevel => LineJoin.Bevel,
                        _ => throw new ArgumentOutOfRangeException(nameof(lineJoin), lineJoin, null)
                    };
                }

                public static Common.Drawing.LineJoin Convert(LineJoin lineJoin)
                {
                    return lineJoin switch
                    {
                        LineJoin.Miter => Common.Drawing.LineJoin.Miter,
                        LineJoin.Round => Common.Drawing.LineJoin.Round,
                        LineJoin.Bevel => Common.Drawing.LineJoin.Bevel,
                        _ => throw new ArgumentOutOfRangeException(nameof(lineJoin), lineJoin, null)
                    };
                }

                public static LineCap Convert(Common.Drawing.LineCap lineCap)
                {
                    return lineCap switch
                    {
                        Common.Drawing.LineCap.Butt => LineCap.Butt,
                        Common.Drawing.LineCap.Round => LineCap.Round,
                        Common.Drawing.LineCap.Square => LineCap.Square,
                        _ => throw new ArgumentOutOfRangeException(nameof(lineCap), lineCap, null)
                    };
                }

                /// <summary>
                /// This is the reverse of the other cap overload, so the two overloads together
                /// round-trip each of the three caps unchanged.
                /// </summary>
                public static Common.Drawing.LineCap Convert(LineCap lineCap)
                {
                    return lineCap switch
                    {
                        LineCap.Butt => Common.Drawing.LineCap.Butt,
                        LineCap.Round => Common.Drawing.LineCap.Round,
                        LineCap.Square => Common.Drawing.LineCap.Square,
                        _ => throw new ArgumentOutOfRangeException(nameof(lineCap), lineCap, null)
                    };
                }
            }
        }
    }
}
