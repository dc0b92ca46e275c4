/*
 * Marks run content with a colour derived from a revision token. Pictures and objects get a
 * background colour and drawings a border; other content, or a result not of type T, gets a
 * shading element added to its style instead.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.ChangeList.Serializers;

internal static class StyledRunContentExtensions
{
    public static T WithBackgroundShading<T>(this T content, TokenId tokenId)
        where T : class, IStyledRunContent
    {
        T? newContent = content switch
        {
            Pict pict => pict.SetBackgroundColour(tokenId.ToColour()) as T,
            WObject wObject => wObject.SetBackgroundColour(tokenId.ToColour()) as T,
            Drawing drawing => drawing.SetBorder(tokenId.ToColour()) as T,
            _ => default(T)
        };
        // A non-null result is returned as is, skipping the style path.
        if (newContent is not null)
        {
            return newContent;
        }
        var shd = RevisionTokenizer.GetShadingElement(tokenId);
        var style = content.Style;
        // Highlight is dropped as the shading is added, and the revision's previous properties get
        // the same shading; a null revision stays null.
        var addShading = style with
        {
            Properties = style.Properties
                .With(shd)
                .Without<Highlight>(),
            Revision = style.Revision is null ? null : style.Revision with
            {
                PreviousProperties = style.Revision.PreviousProperties.With(shd)
            }
        };
        // This path changes the style of the instance passed in and returns that same instance.
        content.Style = addShading;
        return content;
    }
}
