/*
 * Swaps image elements (Drawing, Pict, WObject) in the document for shaded copies from
 * state.Shader and reports each one as an ImageToken. Each overload reserves a token id, shades
 * the image with that id, replaces the original in place, then builds the token from the shaded
 * element. Because these are iterators, the document only changes when the result is enumerated.
 */
using System.Collections.Generic;
using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class ImageSerializer
{
    public static IEnumerable<Token> HandleImage(
        Drawing image,
        TokenId parentId,
        ChangeListState state)
    {
        var imageId = state.TokenIdManager.GetNextTokenId();
        var shadedImage = state.Shader.Shade(image, imageId);

        // The token below reads alt text and revision from shadedImage, not from the original that
        // was replaced.
        image.ReplaceWith(shadedImage);

        yield return GetImageToken(shadedImage, shadedImage.AltText, imageId, parentId);
    }

    public static IEnumerable<Token> HandleImage(
        Pict image,
        TokenId parentId,
        ChangeListState state)
    {
        var imageId = state.TokenIdManager.GetNextTokenId();
        var shadedImage = state.Shader.Shade(image, imageId);

        image.ReplaceWith(shadedImage);

        yield return GetImageToken(shadedImage, shadedImage.AltText, imageId, parentId);
    }

    public static IEnumerable<Token> HandleImage(
        WObject image,
        TokenId parentId,
        ChangeListState state)
    {
        var imageId = state.TokenIdManager.GetNextTokenId();
        var shadedImage = state.Shader.Shade(image, imageId);

        image.ReplaceWith(shadedImage);

        yield return GetImageToken(shadedImage, shadedImage.AltText, imageId, parentId);
    }

    private static ImageToken GetImageToken(IDocxContent image, string altText, TokenId imageId, TokenId parentId)
    {
        // A custom revision takes precedence and is converted by ToOperationType. Otherwise the
        // plain IRevisable revision is used, and an element that implements neither yields null.
        Revision? revision = (image as ICustomRevisable)?.CustomRevision switch
        {
            {} custom => custom.ToOperationType(),
            null => (image as IRevisable)?.Revision,
        };
        return new ImageToken(imageId, parentId, altText, revision);
    }
}
