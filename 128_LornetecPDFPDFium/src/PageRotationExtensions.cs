/*
 * Converts a PageRotation to radians, with clockwise turns given as negative angles, e.g.
 * Clockwise90Degrees gives -π/2, about -1.5708. An undefined enum value throws
 * ArgumentOutOfRangeException.
 */
using System;
using Lornetec.PDF.Common;

namespace Lornetec.PDF.PDFium
{
    public static class PageRotationExtensions
    {
        internal static float ToRadians(this PageRotation pageRotation)
        {
            switch (pageRotation)
            {
                case PageRotation.NoRotation:
                    return 0;
                case PageRotation.Clockwise90Degrees:
                    return (float)-Math.PI / 2;
                case PageRotation.Clockwise180Degrees:
                    return (float)-Math.PI;
                case PageRotation.Clockwise270Degrees:
                    // 270 degrees clockwise is returned as -3π/2, about -4.712, not reduced to
                    // +π/2.
                    return (float)-Math.PI * 3 / 2;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pageRotation), pageRotation, null);
            }
        }
    }
}
