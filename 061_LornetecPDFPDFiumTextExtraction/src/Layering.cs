using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction;

/// <summary>
/// Methods for grouping and sorting <see cref="PDFiumDocument.TextCharacter"/>s into layers, and identifying
/// the  layer structure.
/// </summary>
public static class Layering
{
    /// <summary>
    /// Adjusts the transform of each <see cref="PDFiumDocument.TextCharacter"/> passed in such that they're all
    /// expressed in their actual position, and then returns the results.
    /// </summary>
    /// <param name="transform">The transform that all textCharacters should be transformed by.</param>
    /// <param name="textCharacters">The <see cref="PDFiumDocument.TextCharacter"/>s to transform.</param>
    /// <returns>An <see cref="IEnumerable{TextCharacter}"/> of <see cref="PDFiumDocument.TextCharacter"/> instances</returns>
    public static IEnumerable<PDFiumDocument.TextCharacter> UntransformTextCharactersBy(
        AffineTransform transform,
        IEnumerable<PDFiumDocument.TextCharacter> textCharacters
    )
    {
        // This is a reference check, so only the shared Identity instance skips the work. An equal
        // transform built elsewhere still goes through the iterator and gives the same result.
        if (ReferenceEquals(transform, AffineTransform.Identity))
        {
            // Takes care of rotationGroup = 0
            return textCharacters;
        }

        return TransformedTextCharactersIterator(transform, textCharacters);

        IEnumerable<PDFiumDocument.TextCharacter> TransformedTextCharactersIterator(
            AffineTransform transform,
            IEnumerable<PDFiumDocument.TextCharacter> textCharacters
        )
        {
            // The inverse is computed once per call and reused for every character.
            var inverse = transform.Inverse;
            var textTransform = AffineTransform.Identity;
            var outputTransform = inverse;

            foreach (var t in textCharacters)
            {
                // Consecutive characters usually share a transform, so the product is recomputed
                // only when the transform changes. The starting inverse is also the right output
                // for characters whose transform is Identity.
                if (textTransform != t.Transform)
                {
                    // If the text is transformed by the same transform -> outputTransform will be the same as well
                    textTransform = t.Transform;
                    // The inverse is applied on the left, so the layer rotation is removed from
                    // the character's own transform and the rest of its transform is kept.
                    outputTransform = inverse * textTransform;
                }

                // Only the origin and the transform are changed; the untransformed rectangle,
                // rotation group and index are passed through as they are. Since this is an
                // iterator, the work runs lazily each time the result is enumerated.
                yield return (new PDFiumDocument.TextCharacter(
                    t.Character,
                    t.FontSettings,
                    origin: inverse * t.Origin,
                    t.UntransformedRectangle,
                    outputTransform,
                    t.RotationGroup,
                    t.Index,
                    isModified: 0
                ));
            }
        }
    }

    /// <summary>
    /// Adjusts the tranform of each <see cref="PDFiumDocument.TextCharacter"/> passed in such that they're 
    /// all expressed in their detected position, and then returns the results.
    /// </summary>
    /// <param name="transform">The transform to apply to all textCharacters.</param>
    /// <param name="textCharacters">The <see cref="PDFiumDocument.TextCharacter"/>s to transform.</param>
    /// <returns>An <see cref="IEnumerable{TextCharacter}"/> of <see cref="PDFiumDocument.TextCharacter"/> instances</returns>
    public static IEnumerable<PDFiumDocument.TextCharacter> TransformTextCharactersBy(
        AffineTransform transform,
        IEnumerable<PDFiumDocument.TextCharacter> textCharacters
    )
    {
        // Same reference-only shortcut as the untransform path.
        if (ReferenceEquals(transform, AffineTransform.Identity))
        {
            // Takes care of rotationGroup = 0
            return textCharacters;
        }

        return TransformedTextCharactersIterator(transform, textCharacters);

        IEnumerable<PDFiumDocument.TextCharacter> TransformedTextCharactersIterator(
            AffineTransform transform,
            IEnumerable<PDFiumDocument.TextCharacter> textCharacters
        )
        {
            var inputTransform = AffineTransform.Identity;
            var outputTransform = transform;

            foreach (var t in textCharacters)
            {
                // The output transform is cached per run of equal input transforms.
                if (inputTransform != t.Transform)
                {
                    // If the text has the same input transform -> outputTransform will be the same as well
                    inputTransform = t.Transform;
                    // This is the reverse of the untransform step: the layer transform is applied
                    // on the left to put each character back in its detected position.
                    outputTransform = transform * inputTransform;
                }

                yield return new PDFiumDocument.TextCharacter(
                    t.Character,
                    t.FontSettings,
                    origin: transform * t.Origin,
                    t.UntransformedRectangle,
                    outputTransform,
                    t.RotationGroup,
                    t.Index,
                    isModified: 0
                );
            }
        }
    }

    /// <summary>
    /// Result of <see cref="IdentifyLayerStructure"/> calls.
    /// </summary>
    public class LayerStructure
    {
        /// <summary>Create a new instance</summary>
        /// <param name="mainText">All layers identified as main text.</param>
        /// <param name="floatingText">All layers identified as floating text.</param>
        public LayerStructure(IEnumerable<Layer> mainText, IEnumerable<Layer> floatingText)
        {
            this.MainText = mainText.ToReadOnlyCollection();
            this.FloatingText = floatingText.ToReadOnlyCollection();
        }

        /// <summary>
        /// All layers identified as mainText.
        /// </summary>
        public IReadOnlyList<Layer> MainText { get; }

        /// <summary>
        /// All layers identified as secondary layers which are not to be made use of in most cases.
        /// </summary>
        public IReadOnlyList<Layer> FloatingText { get; }
    }

    /// <summary>
    /// Groups <see cref="PDFiumDocument.TextCharacter"/>s into <see cref="Layer"/> instances, and applies 
    /// various transformations to turn it into a flatter list of semantically-meaningful text blocks.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Expects that TextCharacters are supplied in order, so that sequential letters in a word which might
    /// appear in different rotation groups, for example, are merged as best as possible.
    /// </para>
    /// </remarks>
    /// <param name="textCharacters">The <see cref="PDFiumDocument.TextCharacter"/>s to turn into a
    /// hierarchical layer structure.</param>
    public static IReadOnlyList<Layer> GroupTextCharactersIntoLayers(IEnumerable<PDFiumDocument.TextCharacter> textCharacters)
    {
        // Maps a full turn (2*Pi radians) onto 128 = 2^7 integer steps
        const double scale = 128 / (2 * Math.PI);

        // Each adjacent run of characters with the same rounded rotation becomes one raw group,
        // tagged with its position in the input so the original reading order can be restored
        // later.
        var rawRotationGroups = textCharacters
            .GroupAdjacentBy(textCharacter => (int)Math.Round(textCharacter.Transform.Rotation * scale))
            .Select((group, renderIndex) => Tuple.Create(group.Key, renderIndex, group.ToList()));

        var rotationGroups = new List<Tuple<int, List<Tuple<int, List<PDFiumDocument.TextCharacter>>>>>();

        // Largest raw groups are placed first, so each merged rotation group takes its key from
        // the biggest run of characters with that rotation; smaller runs within one step are
        // folded into it.
        foreach (var rawRotationGroup in rawRotationGroups.OrderBy(group => - group.Item3.Count).AssertAllNotNull())
        {
            var (integerRotation, renderIndex, currentRawRotationGroup) = rawRotationGroup;
            var found_match = false;
            foreach (var rotationGroup in rotationGroups)
            {
                var diff = rotationGroup.Item1;
                // Keys within one step (about 2.8 degrees) are merged. The second test handles the
                // wrap at a full turn: keys 63 and -64 differ by 127, and |127 - 128| = 1, so they
                // join the same group.
                if (Math.Abs(diff - integerRotation) <= 1 || (Math.Abs(Math.Abs(diff - integerRotation) - 128) <= 1))
                {
                    rotationGroup.Item2.Add(Tuple.Create(renderIndex, currentRawRotationGroup));
                    found_match = true;
                    break;
                }
            }

            if (!found_match)
            {
                rotationGroups.Add(
                    Tuple.Create(
                        integerRotation,
                        new List<Tuple<int, List<PDFiumDocument.TextCharacter>>>
                        {
                            Tuple.Create(renderIndex, currentRawRotationGroup)
                        }
                    )
                );
            }
        }

        var layers = rotationGroups.Select(
            rotationGroup =>
            {
                // Runs are put back in render order so that letters of one word split across runs
                // stay in sequence within the layer.
                var characterGroup = rotationGroup.Item2
                    .OrderBy(subgroup => subgroup.Item1)
                    .SelectMany(subgroup => subgroup.Item2)
                    .ToList();

                // https://stackoverflow.com/questions/3419225/converting-negative-rotation-matrix-to-values-between-0360-degrees
                var characterRotations = rotationGroup.Item1 <= -62 || rotationGroup.Item1 >= 62
                    ? characterGroup.Select(character =>
                    {
                        var characterRotation = character.Transform.Rotation;
                        if (characterRotation < 0)
                        {
                            characterRotation += (float) (2 * Math.PI);
                        }
                        return characterRotation;
                    })
                    : characterGroup.Select(character => character.Transform.Rotation);

                // The median keeps a few outlying character angles from tilting the whole layer;
                // every character is then expressed relative to this rotation.
                var layerTransform = AffineTransform.RotationBy(
                    OrderStatistics.Median(characterRotations)
                );

                var layer = new Layer(
                    transform: layerTransform,
                    textCharacters: UntransformTextCharactersBy(layerTransform, characterGroup)
                );

                return layer;
            }
        );

        return layers.ToList();
    }


    /// <summary> Determines which layers are floating (unaligned?) layers and returns them separately. </summary>
    /// <param name="layers">The list of layers to check.</param>
    /// <returns>a <see cref="LayerStructure"/> instance.</returns>
    public static LayerStructure IdentifyLayerStructure(IEnumerable<Layer> layers)
    {
        // The input is materialized once, so it is not enumerated again by Count, Max and
        // Partition.
        var materializedLayers = layers.AsCollection();

        // With no layers, Max below would throw, so an empty structure is returned instead.
        if (materializedLayers.Count == 0)
        {
            return new LayerStructure(
                mainText: Enumerable.Empty<Layer>(),
                floatingText: Enumerable.Empty<Layer>()
            );
        }

        var maxTextLength = materializedLayers.Max(layer => layer.TextCharacters.Count);
        // The predicate accepts every layer, so floating text always comes back empty and
        // maxTextLength has no effect on the result.
        return materializedLayers.Partition(
            layer => true,
            (mainTextLayers, floatingTextLayers) => new LayerStructure(
                mainTextLayers.AssertNotNull(),
                floatingTextLayers.AssertNotNull()
            )
        );
    }


    /// <summary>
    /// Represents a group of <see cref="PDFiumDocument.TextCharacter"/>s that are rotated by the same amount.
    /// </summary>
    public class Layer
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="transform">The transform for the layer.</param>
        /// <param name="textCharacters">All text characters found on this layer.</param>
        public Layer(AffineTransform transform, IEnumerable<PDFiumDocument.TextCharacter> textCharacters)
        {
            Transform = transform;
            // The characters are materialized here. The lazy untransform iterator therefore runs
            // once, when the layer is built, and not on every read.
            TextCharacters = textCharacters.ToReadOnlyCollection();
        }

        /// <summary>The transform that was applied to the layer to normalize &amp; align the layer.</summary>
        public AffineTransform Transform { get; }

        /// <summary>The text characters that were visually found on this layer (eg, unrotated).</summary>
        public IReadOnlyList<PDFiumDocument.TextCharacter> TextCharacters { get; }
    }
}
