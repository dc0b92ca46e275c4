/*
 * Works out highlight geometry from PDFium text characters: one character's rectangle and
 * rotation, or one shared rotation for a run of characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;

public static class Highlighting
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static float TransformationAngle(PDFiumDocument.TextCharacter _) => _.Transform.Rotation;

    internal static Rectangle UnrotatedRectangle(PDFiumDocument.TextCharacter _) => _.Rectangle;

    internal static float TransformationAngle(IReadOnlyList<PDFiumDocument.TextCharacter> _)
    {
        // Average throws on an empty list, so a word must have at least one character.
        var rotations = _.Select(__ => TransformationAngle(__)).ToList();
        var avgRotation = rotations.Average();

        // Example: rotations 0.001 and 0.002 average 0.0015, both lie within 0.003, so 0.0015 is
        // returned; 0 and 0.01 average 0.005 and fall through.
        if (rotations.TrueForAll(rotation => Math.Abs(rotation - avgRotation) < 0.003))
        {
            return avgRotation;
        }

        // Mixed rotations are reduced modulo a quarter turn (pi/2), and negative values are
        // shifted up by pi/2, giving two alternative representations.
        var quarterRotations = rotations.ConvertAll(rotation => rotation % (MathF.PI / 2));
        var normedRotations = quarterRotations.ConvertAll(rotation => rotation >= 0 ? rotation : rotation + MathF.PI / 2);

        // Four estimates of the rotation within a quarter turn are scored by the summed
        // canonicalized difference, scaled by 8, from the original rotations; the lowest score
        // wins.
        var quarterRotationCandidate = new[]
        {
            quarterRotations.MiddleHalf(2).Average(),
            normedRotations.MiddleHalf(2).Average(),
            quarterRotations.Median(),
            normedRotations.Median()
        }.ArgMin(
            candidate => rotations.Sum(
                rotation => Math.Abs(((rotation - candidate) * 8).CanonicalizeAngle())
            )
        );

        // Among the winner shifted by whole quarter turns, the one closest in total to the actual
        // rotations is chosen and then canonicalized.
        return new[]
        {
            quarterRotationCandidate,
            quarterRotationCandidate + MathF.PI / 2,
            quarterRotationCandidate + MathF.PI,
            quarterRotationCandidate - MathF.PI / 2
        }.ArgMin(
            candidate => rotations.Sum(
                rotation => Math.Abs((rotation - candidate).CanonicalizeAngle())
            )
        ).CanonicalizeAngle();
    }
}
