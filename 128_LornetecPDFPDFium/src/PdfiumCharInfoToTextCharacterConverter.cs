/*
 * Turns an array of PDFium extended character records into a read-only list of TextCharacter
 * objects in the caller's coordinate basis. TextCharactersFromCharInfo first fills the per-call
 * fields: the change of basis, per-matrix rotation data, per-font descriptors, a one-entry font
 * settings cache and a pending whitespace list. Only after that does it build characters, because
 * TextCharacterFromCharInfo and its helpers read those fields. For each record kept by
 * IterateTextIndices, it computes a box, origin and font settings. It may then rewrite the
 * preceding whitespace entry or flag pending whitespace before appending the new character.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using static Lornetec.PDF.PDFium.PDFiumDocument.API;

namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// Holds state for one conversion at a time; every call to TextCharactersFromCharInfo
    /// overwrites all fields, so one instance must not run two conversions concurrently.
    /// </summary>
    class PdfiumCharInfoToTextCharacterConverter
    {
        /// <summary>
        /// Per-matrix data shared by every character whose MatrixId selects it, so rotations and
        /// cache keys are computed once per matrix rather than per character.
        /// </summary>
        private class InnerTransformInfo
        {
            /// <summary>
            ///     The transform created directly from the PDFium struct. Most transform operations are performed with this
            ///     transform.
            /// </summary>
            public InnerAffineTransform InnerTransform;

            /// <summary>
            ///     Transform that rotates a rectangle reconstructed from inner_transform back to its original orientation
            ///     (unrotated by the inner_transform)
            /// </summary>
            public AffineTransform RotateBack;

            /// <summary>
            ///     Transform that rotates a point aligned with the content of the page to the orientation expected by PDFium
            /// </summary>
            public AffineTransform RotateOut;

            /// <summary>
            /// Rotation bucket in steps of π/16, ranging from -15 to 16, computed by the static
            /// method of the same name from the combined page and matrix rotation.
            /// </summary>
            public int InvInnerTransformKeyForFontSettingsCache;
        }

        /// <summary>
        /// Indexed directly by MatrixId; slot 0 always holds the page-rotation-only entry, and
        /// slots for ids that never occur stay null.
        /// </summary>
        private InnerTransformInfo[] _innerTransformInfos;
        /// <summary>
        /// Indexed directly by FontId; ids with equal descriptors point to the same instance, and
        /// unused slots stay null.
        /// </summary>
        private PDFiumDocument.FontDescriptor[] _fontDescriptors;
        /// <summary>
        /// The last FontSettings handed out; consecutive characters with the same font id, color
        /// and size receive this same instance.
        /// </summary>
        private FontSettings _fontSettingsCache;
        private AffineTransform _changeOfBasis;
        /// <summary>
        /// Spaces and tabs awaiting a decision by ProcessIgnoreWhitespace; entries are swapped out
        /// whenever the line-break handlers replace the matching list element.
        /// </summary>
        private List<TextCharacter> _ignoreWhitespace;

        internal ReadOnlyCollection<TextCharacter> TextCharactersFromCharInfo(
            PDFiumDocument.API.FPDF_EXT_CHARINFO[] charInfos,
            PDFiumDocument.API.HFPDFTextPage hFpdfTextPage,
            AffineTransform changeOfBasis,
            PageRotation pageRotation
        )
        {
            var textCharacters = new List<TextCharacter>(charInfos.Length);
            _changeOfBasis = changeOfBasis;
            // Both lookup tables must exist before the loop, since TextCharacterFromCharInfo
            // indexes them by the record's MatrixId and FontId.
            _innerTransformInfos = PrepareTransformation(charInfos, pageRotation);
            _fontDescriptors = PrepareFontDescriptors(charInfos, hFpdfTextPage);
            // Reset so a cache hit can only come from a character of this call, not from settings
            // built against an earlier descriptor array.
            _fontSettingsCache = FontSettings.Empty;
            _ignoreWhitespace = new List<TextCharacter>();

            foreach (int i in IterateTextIndices(charInfos))
            {
                // A ref avoids copying the struct, which is then passed on by in-reference.
                ref FPDF_EXT_CHARINFO ch = ref charInfos[i];
                Debug.Assert(ch.IsGenerated == 0);
                var textCharacter = TextCharacterFromCharInfo(in ch, i, pageRotation);
                // Both steps look at the already-built list before the new character is appended,
                // so numProcessed equals the index the new character will take. The line-break
                // step runs first because it may replace the previous element, and the whitespace
                // step then reads that replacement.
                ProcessPossibleLineBreak(textCharacters.Count, textCharacters, textCharacter);
                ProcessIgnoreWhitespace(textCharacters.Count, textCharacters, textCharacter);
                textCharacters.Add(textCharacter);
            }

            return textCharacters.AsReadOnly();
        }

        /// <summary>
        /// Returns, eagerly, the indices of the records to convert. The first occurrence of each
        /// distinct record is kept. A repeated record is kept only if it is an 'f', equals the
        /// record right before it, and that previous record was not itself skipped. Example:
        /// identical f, f, f are all kept. For f(A), x, f(A), f(A), index 2 is skipped because it
        /// differs from index 1, and index 3 is then skipped because index 2 was skipped.
        /// </summary>
        private static IEnumerable<int> IterateTextIndices(FPDF_EXT_CHARINFO[] charInfos)
        {
            var indices = new List<int>(charInfos.Length);
            var seenCharInfos = new HashSet<FPDF_EXT_CHARINFO>();
            bool maybeDuplicateF = false;

            for (int i = 0; i < charInfos.Length; i++)
            {
                // Captures whether the previous index was skipped, because the flag is set on
                // every duplicate and cleared again whenever an index is added.
                bool wasMaybeDuplicateF = maybeDuplicateF;
                ref FPDF_EXT_CHARINFO ch = ref charInfos[i];
                if (!seenCharInfos.Add(ch))
                {
                    maybeDuplicateF = true;
                    if ((char) ch.Unicode != 'f' || i < 1 || charInfos[i] != charInfos[i - 1] || wasMaybeDuplicateF)
                    {
                        continue;
                    }
                }

                maybeDuplicateF = false;

                indices.Add(i);
            }

            return indices;
        }

        /// <summary>
        /// Builds a table from FontId to descriptor, calling FromFontId once per distinct id with
        /// the FontCharIndex of the first character using it. Records with FontId -1 have no font
        /// and get no slot.
        /// </summary>
        private static PDFiumDocument.FontDescriptor[] PrepareFontDescriptors(FPDF_EXT_CHARINFO[] charInfos,
            HFPDFTextPage hFpdfTextPage)
        {
            // Initial capacity. The array doubles when a larger FontId appears, until that FontId
            // fits.
            int maxNumberOfFontIds = 20;
            // Maps each descriptor value to the first FontId that produced it, so later ids with
            // an equal descriptor reuse that instance.
            var cache = new Dictionary<PDFiumDocument.FontDescriptor, int>(maxNumberOfFontIds);
            var fontDescriptors = new PDFiumDocument.FontDescriptor[maxNumberOfFontIds];

            for (int i = 0; i < charInfos.Length; i++)
            {
                ref FPDF_EXT_CHARINFO ch = ref charInfos[i];
                int fontId = ch.FontId;
                if (fontId == -1)
                {
                    continue;
                }

                // Doubles until the id fits. For example, FontId 45 grows the table from 20 to 40
                // to 80.
                while (fontId >= maxNumberOfFontIds)
                {
                    maxNumberOfFontIds *= 2;
                    Array.Resize(ref fontDescriptors, maxNumberOfFontIds);
                }

                if (fontDescriptors[fontId] != null)
                {
                    continue;
                }

                var fd = PDFiumDocument.FontDescriptor.FromFontId(
                    hFpdfTextPage, fontId, ch.FontCharIndex);
                int existingFontId = cache.GetValueOrDefault(fd, -1);
                if (existingFontId != -1)
                {
                    fontDescriptors[fontId] = fontDescriptors[existingFontId];
                    continue;
                }

                cache[fd] = fontId;
                fontDescriptors[fontId] = fd;
            }

            return fontDescriptors;
        }

        /// <summary>
        /// Builds a table from MatrixId to rotation data; the loop skips ids already filled, so
        /// each matrix is analysed once.
        /// </summary>
        private static InnerTransformInfo[] PrepareTransformation(FPDF_EXT_CHARINFO[] charInfos,
            PageRotation pageRotation)
        {
            int maxMatId = 100;
            var transformationInfos = new InnerTransformInfo[maxMatId];
            // With the identity matrix, this yields the canonicalized page rotation alone.
            float pageRotationRadians =
                InnerRotation(InnerAffineTransform.Identity, pageRotation);
            transformationInfos[0] = new InnerTransformInfo
            {
                InnerTransform = InnerAffineTransform.Identity,
                // Rotates out/in around origin(0, 0) by -pageRotationRadians
                RotateOut = AffineTransform.RotationBy(-pageRotationRadians),
                RotateBack = AffineTransform.RotationBy(pageRotationRadians),
                InvInnerTransformKeyForFontSettingsCache = InvInnerTransformKeyForFontSettingsCache(pageRotationRadians)
            };

            for (int i = 0; i < charInfos.Length; i++)
            {
                ref FPDF_EXT_CHARINFO ch = ref charInfos[i];
                int matId = ch.MatrixId;
                while (matId >= maxMatId)
                {
                    maxMatId *= 2;
                    Array.Resize(ref transformationInfos, maxMatId);
                }

                // This also skips every record with MatrixId 0, because slot 0 was filled above.
                if (transformationInfos[matId] is not null)
                {
                    continue;
                }

                var matWrapper = new InnerTransformInfo
                {
                    InnerTransform = ch.Matrix.AsInnerAffineTransform(true)
                };

                // Combined angle of page rotation and text matrix, canonicalized to (-π, π] as the
                // key function below asserts.
                float rotation = InnerRotation(matWrapper.InnerTransform, pageRotation);
                // The threshold of 0.01 radians is about 0.57 degrees.
                if (Math.Abs(rotation) < 0.01)
                {
                    // Avoid numerical issues for "unrotated" transformations. Otherwise, the character's boxes might
                    // rarely end up upside-down or right-left mirrored.
                    matWrapper.RotateBack = AffineTransform.Identity;
                    // Using the shared Identity instance matters: TextCharacterFromCharInfo tests
                    // ReferenceEquals against it to skip rotating the origin.
                    matWrapper.RotateOut = AffineTransform.Identity;
                }
                else
                {
                    // RotateBack turns by the angle and RotateOut by its negative, so the two are
                    // inverses of each other.
                    matWrapper.RotateBack = AffineTransform.RotationBy(rotation);
                    matWrapper.RotateOut = AffineTransform.RotationBy(-rotation);
                }

                matWrapper.InvInnerTransformKeyForFontSettingsCache = InvInnerTransformKeyForFontSettingsCache(rotation);
                transformationInfos[matId] = matWrapper;
            }

            return transformationInfos;
        }

        private static float InnerRotation(InnerAffineTransform inner_transform, PageRotation pageRotation)
        {
            return (pageRotation.ToRadians() + inner_transform.Rotation).CanonicalizeAngle();
        }

        /// <summary>
        /// Rounds the angle to the nearest multiple of π/16. The branches exist because a cast to
        /// int truncates toward zero, so positive values need +0.5 and negative values need -0.5.
        /// Examples: π/2 gives 8.5, truncated to 8; -π/2 gives -8.5, truncated to -8; anything
        /// above -π/32 gives 0.
        /// </summary>
        private static int InvInnerTransformKeyForFontSettingsCache(float rotationAngle)
        {
            Assert.That(-float.Pi < rotationAngle && rotationAngle <= float.Pi,
                $"-fPi < rotationAngle && rotationAngle <= fPi");

            int result;
            if (rotationAngle > -float.Pi / 32)
            {
                // Covers non-negative angles and small negatives down to -π/32, which all land in
                // 0 or higher. π gives 16.5, which truncates to 16.
                result = (int) ((16f * rotationAngle) / Math.PI + 0.5);
            }
            else if (rotationAngle > -float.Pi + float.Pi / 32)
            {
                // Negative angles from -π/32 down to -π+π/32 map to -1 through -15.
                result = (int) ((16f * rotationAngle) / float.Pi - 0.5);
            }
            else
            {
                // Close to -180 degrees, grouped with +180 degrees
                result = 16;
            }

            return result;
        }

        /// <summary>
        /// Assembles one TextCharacter: a box from ComputeCharacterBox, font settings from the
        /// one-entry cache, and an origin moved into the caller's basis.
        /// </summary>
        private TextCharacter TextCharacterFromCharInfo(in FPDF_EXT_CHARINFO charInfo, int originalIndex, PageRotation pageRotation)
        {
            var matWrapper = _innerTransformInfos[charInfo.MatrixId];
            var rectangle = ComputeCharacterBox(in charInfo, matWrapper, pageRotation);
            var color = Color.FromArgb((int) charInfo.ColorARGB);
            // The font settings are cached and usually shared many times between the TextCharacters.
            var fontSettings = FontSettingsFromCharInfo(in charInfo, matWrapper.InnerTransform, color);
            var origin = TransformXY(_changeOfBasis, charInfo.Origin.X, charInfo.Origin.Y);
            var renderedOrigin = new Lornetec.PDF.Common.Primitives.Point(origin.Item1, origin.Item2);
            // When a rotation is present, the origin is turned back by the same RotateBack used
            // for the box, so origin and box share the unrotated frame.
            var rotatedOrigin = ReferenceEquals(matWrapper.RotateOut, AffineTransform.Identity)
                ? renderedOrigin
                : matWrapper.RotateBack * renderedOrigin;

            return new TextCharacter(
                (char) charInfo.Unicode,
                fontSettings,
                rotatedOrigin,
                rectangle,
                matWrapper.RotateOut,
                matWrapper.InvInnerTransformKeyForFontSettingsCache,
                originalIndex,
                0
            );
        }

        /// <summary>
        /// Returns the cached FontSettings when font id, color and raw size match; otherwise it
        /// builds a new one and caches it. Example: RawFontSize 12 under a matrix that scales both
        /// axes by 0.5 has SqrtDeterminant 0.5, giving a size of 6.00.
        /// </summary>
        private FontSettings FontSettingsFromCharInfo(in FPDF_EXT_CHARINFO charInfo, InnerAffineTransform innerTransform,
            Color color)
        {
            int fontId = charInfo.FontId;
            var fontDescriptor = fontId == -1 ? null : _fontDescriptors[fontId];
            // We use the positive SqrtDeterminant because any transformation of the inner transform that includes
            // reflection results in all characters being upside down.
            float wrawFontSize = (float) Math.Abs(Math.Round(charInfo.RawFontSize * innerTransform.SqrtDeterminant, 2));

            if (fontId == _fontSettingsCache.FontId
                && color == _fontSettingsCache.Color
                && Math.Abs(wrawFontSize - _fontSettingsCache.FontSize) < 0.01)
            {
                return _fontSettingsCache;
            }

            // When VerticalScale yields no value, the null-coalescing falls back to the
            // determinant-based size.
            float wscaledFontSize =
                (float) Math.Abs(Math.Round((innerTransform.VerticalScale * charInfo.RawFontSize) ?? wrawFontSize, 2));
            _fontSettingsCache =
                new FontSettings(fontDescriptor, wrawFontSize, wscaledFontSize, color);
            return _fontSettingsCache;
        }

        /// <summary>
        /// Maps PDFium's character box, which is relative to the text matrix translation E and F,
        /// into the caller's basis. The result must satisfy left ≤ right and top ≤ bottom, as the
        /// assertions check. Rotated characters are returned in their unrotated frame via
        /// RotateBack.
        /// </summary>
        private Lornetec.PDF.Common.Primitives.Rectangle ComputeCharacterBox(in FPDF_EXT_CHARINFO charInfo, InnerTransformInfo transformInfo, PageRotation pageRotation)
        {
            var charBox = charInfo.CharacterBox;
            float charBoxLeft = charBox.Left;
            float charBoxRight = charBox.Right;
            float charBoxBottom = charBox.Bottom;
            float charBoxTop = charBox.Top;
            Assert.That(charBoxLeft <= charBoxRight && charBoxBottom <= charBoxTop,
                $"left <= right && bottom <= top");

            var textMatrix = charInfo.Matrix;
            // Only when neither the page nor the text matrix rotates or scales can the box be
            // translated and re-based without the inner transform.
            if (charInfo.MatrixId == 0 && pageRotation == PageRotation.NoRotation)
            {
                // We do not need any special processing here.
                (charBoxLeft, charBoxBottom) = TransformXY(
                    _changeOfBasis,
                    charBoxLeft + textMatrix.E,
                    charBoxBottom + textMatrix.F
                );
                (charBoxRight, charBoxTop) = TransformXY(
                    _changeOfBasis, charBoxRight + textMatrix.E, charBoxTop + textMatrix.F);

                // For no rotation, no need to take into account explicit reflections with "clean" Sheer.
                return Lornetec.PDF.Common.Primitives.Rectangle.FromEdges(
                    charBoxLeft, charBoxRight, charBoxTop, charBoxBottom);
            }

            // Applies the inner transform together with translation E and F, then the change of
            // basis: TransformXY applies its second transform first.
            var transform = transformInfo.InnerTransform.AsAffineTransform(textMatrix.E, textMatrix.F);
            (charBoxLeft, charBoxBottom) = TransformXY(_changeOfBasis, transform, charBoxLeft, charBoxBottom);
            (charBoxRight, charBoxTop) = TransformXY(_changeOfBasis, transform, charBoxRight, charBoxTop);

            // Near-zero rotation: no back-rotation is needed, only reflection restoration and the
            // repair of inverted edges.
            if (Math.Abs(transformInfo.RotateOut.Rotation) < 0.01)
            {
                ApplyExplicitReflection(transform, ref charBoxLeft, ref charBoxRight, ref charBoxBottom, ref charBoxTop);
                // An inverted vertical order is accepted only for very flat boxes, where the
                // height is under tan(0.01) times the width.
                if (charBoxTop > charBoxBottom)
                {
                    // Some fonts have negative character box heights.
                    // We ignore that and hope for the best.
                    float width = charBoxRight - charBoxLeft;
                    float height = charBoxTop - charBoxBottom;
                    Assert.That(
                        width > 0 && height > 0 && height < width * Math.Tan(0.01),
                        $"unexpected character box");
                    (charBoxBottom, charBoxTop) = (charBoxTop, charBoxBottom);
                }

                Assert.That(charBoxTop <= charBoxBottom, $"top <= bottom");
                // Negative width is accepted for near-zero-width boxes, or whenever the shear
                // factor is negative.
                if (charBoxRight < charBoxLeft)
                {
                    // Whole character spaces sometimes show negative width, but that is okay.
                    // We ignore that and hope for the best.
                    float width = charBoxLeft - charBoxRight;
                    float height = charBoxBottom - charBoxTop;
                    Assert.That(
                        width > 0 && height > 0 && width < height * Math.Tan(0.01) || transform.Inner.SheerFactor < 0,
                        $"unexpected character box");
                    (charBoxRight, charBoxLeft) = (charBoxLeft, charBoxRight);
                }

                Assert.That(charBoxLeft <= charBoxRight, $"left <= right");
                return Lornetec.PDF.Common.Primitives.Rectangle.FromEdges(
                    charBoxLeft, charBoxRight, charBoxTop, charBoxBottom);
            }

            (charBoxLeft, charBoxBottom) = TransformXY(
                transformInfo.RotateBack, charBoxLeft, charBoxBottom);
            (charBoxRight, charBoxTop) = TransformXY(
                transformInfo.RotateBack, charBoxRight, charBoxTop);

            ApplyExplicitReflection(transform, ref charBoxLeft, ref charBoxRight, ref charBoxBottom, ref charBoxTop);
            Assert.That(charBoxTop <= charBoxBottom, $"top <= bottom");
            // Left and right are swapped only for non-positive shear; with positive shear, an
            // inverted box fails the assertion below.
            if (transform.Inner.SheerFactor <= 0 && charBoxRight < charBoxLeft)
            {
                // Whole character spaces sometimes show negative width with some rotation, but that is okay.
                // We ignore that and hope for the best.
                (charBoxRight, charBoxLeft) = (charBoxLeft, charBoxRight);
            }

            Assert.That(charBoxLeft <= charBoxRight, $"left <= right");
            return Lornetec.PDF.Common.Primitives.Rectangle.FromEdges(
                charBoxLeft, charBoxRight, charBoxTop, charBoxBottom);
        }

        /// <summary>
        /// Swaps the horizontal edges when the transform reflects along x and the vertical edges
        /// when it reflects along y.
        /// </summary>
        private static void ApplyExplicitReflection(AffineTransform transform, ref float left, ref float right, ref float bottom, ref float top)
        {
            // PDFium incorporates reflections explicitly rather than via a flipping matrix -- we restore them here.
            if (transform.XReflection < 0)
            {
                (left, right) = (right, left);
            }

            if (transform.YReflection < 0)
            {
                (top, bottom) = (bottom, top);
            }
        }

        /// <summary>
        /// Applies the transform in the form x' = M11·x + M12·y + OffsetX and y' = M21·x + M22·y +
        /// OffsetY.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static (float, float) TransformXY(AffineTransform transform0, float x, float y)
        {
            return (transform0.M11 * x + transform0.M12 * y + transform0.OffsetX,
                transform0.M21 * x + transform0.M22 * y + transform0.OffsetY);
        }

        /// <summary>
        /// Applies transform1 first and then transform0. Example: with transform1 translating by
        /// (10, 0) and transform0 scaling by 2, the point (1, 1) becomes (11, 1) and then (22, 2).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static (float, float) TransformXY(AffineTransform transform0, AffineTransform transform1, float x, float y)
        {
            float u = transform1.M11 * x + transform1.M12 * y + transform1.OffsetX;
            float v = transform1.M21 * x + transform1.M22 * y + transform1.OffsetY;

            return (transform0.M11 * u + transform0.M12 * v + transform0.OffsetX,
                transform0.M21 * u + transform0.M22 * v + transform0.OffsetY);
        }

        /// <summary>
        /// Looks at the character just before the new one. A preceding space or tab may be widened,
        /// while a preceding line break may trigger restoring a collapsed trailing whitespace. A
        /// line break as the new character, or an empty list, does nothing.
        /// </summary>
        private void ProcessPossibleLineBreak(int numProcessed, List<TextCharacter> textCharacters,
            TextCharacter textCharacter)
        {
            if (numProcessed <= 0)
            {
                return;
            }

            if (textCharacter.Character == '\r' || textCharacter.Character == '\n')
            {
                return;
            }

            var previous = textCharacters[numProcessed - 1];
            switch (previous.Character)
            {
                case ' ':
                case '\t':
                {
                    HandleBeforeWhitespace(numProcessed, textCharacters, previous, textCharacter);
                    break;
                }
                case '\r':
                case '\n':
                {
                    HandleAfterLineBreak(numProcessed, textCharacters, textCharacter);
                    break;
                }
            }
        }

        /// <summary>
        /// Only handles characters in rotation group 0. The whitespace is widened either to span
        /// its two neighbours or to reach the next character.
        /// </summary>
        private void HandleBeforeWhitespace(int numProcessed, List<TextCharacter> textCharacters,
            TextCharacter whitespace, TextCharacter next)
        {
            if (whitespace.RotationGroup != 0 || next.RotationGroup != 0)
            {
                return;
            }

            // Whenever there is a substantial space or the whitespace is vanishingly small, we expand the whitespace
            // to reflect its enclosing bounds.
            float rightExpansion = next.Rectangle.Left - whitespace.Rectangle.Right;
            // A gap of more than 3 units to the next character's left edge counts as significant.
            bool hasSignificantExpansion = rightExpansion > 3.0f;

            float minimumDimension = GetMinimumDimension(whitespace);
            // With a font size of 12, the minimum is 1.2, so a 0.5-wide space counts as vanishing.
            bool hasVanishingWidth = Math.Abs(whitespace.Rectangle.Width) < minimumDimension ||
                                     Math.Abs(whitespace.Rectangle.Height) < minimumDimension;

            if (!hasVanishingWidth && !hasSignificantExpansion)
            {
                return;
            }

            TextCharacter expandedWhitespace = null;
            if (hasVanishingWidth)
            {
                // Spanning both neighbours needs a character before the whitespace, which only
                // exists from the second list element on.
                if (numProcessed <= 1)
                {
                    return;
                }

                var maybePrevious = textCharacters[numProcessed - 2];
                float originX = whitespace.Origin.X;
                // Neighbours count as on the same line when their origin Y lies within 10% of the
                // neighbour's box height and their horizontal order matches the whitespace origin.
                bool prevSameLine = Math.Abs(maybePrevious.Origin.Y - whitespace.Origin.Y) <
                                    0.1 * maybePrevious.Rectangle.Height && maybePrevious.Rectangle.Left <= originX;
                bool nextSameLine = Math.Abs(whitespace.Origin.Y - next.Origin.Y) <
                                    0.1 * next.Rectangle.Height && originX <= next.Rectangle.Left;
                if (prevSameLine && nextSameLine)
                {
                    expandedWhitespace = whitespace.ExpandToRightAndLeft(maybePrevious, next);
                }
            }
            else if (hasSignificantExpansion)
            {
                // Reached only when the width is not vanishing. A vanishing whitespace that fails
                // the same-line test gets no expansion, even across a large gap.
                expandedWhitespace = whitespace.ExpandToRight(rightExpansion);
            }

            if (expandedWhitespace == null)
            {
                return;
            }

            textCharacters[numProcessed - 1] = expandedWhitespace;
            // Keeps the pending list pointing at the object that is now in the result list.
            if (_ignoreWhitespace.Remove(whitespace))
            {
                _ignoreWhitespace.Add(expandedWhitespace);
            }
        }

        /// <summary>
        /// Handles a whitespace just before one or more line breaks whose box height has collapsed
        /// below the minimum. It finds a full-height character earlier on that line and restores
        /// the whitespace's vertical extent from it.
        /// </summary>
        private void HandleAfterLineBreak(int numProcessed, List<TextCharacter> textCharacters, TextCharacter textCharacter)
        {
            // This handles the common case, when the last whole space or tab from the previous line gets small
            // after the line break, possibly together with other characters, and the seemingly missing space
            // interferes with the text analysis.
            int lastWhitespaceIndex = LastNonLineBreakIndex(textCharacters, numProcessed - 1);
            if (lastWhitespaceIndex < 0)
            {
                return;
            }

            var whitespace = textCharacters[lastWhitespaceIndex];
            if (whitespace.Character != ' ' && whitespace.Character != '\t')
            {
                return;
            }

            if (whitespace.RotationGroup != 0 || textCharacter.RotationGroup != 0)
            {
                return;
            }

            float minimumDimension = GetMinimumDimension(whitespace);
            if (Math.Abs(whitespace.Rectangle.Height) >= minimumDimension)
            {
                return;
            }

            // The search starts before the whitespace and stops at the previous line break, so
            // only characters of the same line are candidates.
            int maybePreviousLineIndex =
                LastIndexOfMinimumHeightOnSameLine(textCharacters, lastWhitespaceIndex - 1, minimumDimension);
            if (maybePreviousLineIndex < 0)
            {
                return;
            }

            var maybePreviousLine = textCharacters[maybePreviousLineIndex];
            float originX = whitespace.Origin.X;
            // The donor must lie above the new character by origin Y and start at or left of the
            // whitespace origin.
            if (!(maybePreviousLine.Origin.Y < textCharacter.Origin.Y &&
                  maybePreviousLine.Rectangle.Left <= originX))
            {
                return;
            }

            var restoredWhitespace = whitespace.RestoreLineYFrom(maybePreviousLine);
            textCharacters[lastWhitespaceIndex] = restoredWhitespace;
            if (_ignoreWhitespace.Remove(whitespace))
            {
                _ignoreWhitespace.Add(restoredWhitespace);
            }
        }

        /// <summary>
        /// Walks backward from the index over '\r' and '\n' and returns -1 when only line breaks
        /// remain.
        /// </summary>
        private static int LastNonLineBreakIndex(List<TextCharacter> textCharacters, int index)
        {
            for (int i = index; i >= 0; i--)
            {
                char prev = textCharacters[i].Character;
                if (prev != '\r' && prev != '\n')
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Walks backward for the nearest character whose box height reaches the minimum, returning
        /// -1 as soon as it meets a line break or the start of the list.
        /// </summary>
        private static int LastIndexOfMinimumHeightOnSameLine(List<TextCharacter> list, int index, float minimumHeight)
        {
            for (int i = index; i >= 0; i--)
            {
                var ch = list[i].Character;
                if (ch == '\r' || ch == '\n')
                {
                    return -1;
                }

                if (list[i].Rectangle.Height < minimumHeight)
                {
                    continue;
                }

                return i;
            }

            return -1;
        }

        /// <summary>
        /// The 0.00001 floor keeps the threshold positive even for a font size of zero.
        /// </summary>
        private static float GetMinimumDimension(TextCharacter node)
        {
            return Math.Max(0.00001f, node.FontSettings.FontSize * 0.1f);
        }

        private void ProcessIgnoreWhitespace(int numProcessed, List<TextCharacter> textCharacters,
            TextCharacter textCharacter)
        {
            // A character qualifies when it is the first one, or when its top exceeds the previous
            // bottom by more than 1 unit. With top ≤ bottom, as asserted in ComputeCharacterBox,
            // that means it starts lower than the previous character. Non-qualifying characters
            // leave the pending list untouched.
            if (numProcessed == 0 || textCharacters[numProcessed - 1].Rectangle.Bottom + 1.0f < textCharacter.Rectangle.Top)
            {
                if (textCharacter.Character != ' ' && textCharacter.Character != '\t')
                {
                    foreach (var node in _ignoreWhitespace)
                    {
                        // Only pending whitespace whose box ends at or left of the new character's
                        // left edge is flagged; the rest is dropped when the list is cleared.
                        if (node.Rectangle.Right <= textCharacter.Rectangle.Left)
                        {
                            node.UpdateWithFlag(TextCharacter.MetaFlag.IsIgnoredWhitespace);
                        }
                    }

                    _ignoreWhitespace.Clear();
                    return;
                }

                // A qualifying space or tab is only queued; the decision waits for the next
                // qualifying non-whitespace character.
                _ignoreWhitespace.Add(textCharacter);
            }
        }
    }
}
