/*
 * Applies and removes the text style that the redline settings give for an element's change type,
 * and recovers the change type from the element's font colour.
 */
using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

internal class HtmlTextElementFormatter : IElementRedlineFormatter<HtmlTextElement>
{
    private readonly RedlineSettings _redlineSettings;

    public HtmlTextElementFormatter(RedlineSettings redlineSettings)
    {
        _redlineSettings = redlineSettings;
    }

    public void ApplyRedlineFormatting(HtmlTextElement element)
    {
        var style = _redlineSettings.ResolveTextStyle(element.ChangeType);
        if(style is not null)
            element.AddStyle(style);
    }

    public void RemoveRedlineFormatting(HtmlTextElement element)
    {
        // The style is resolved from the current change type, so that type must still match the
        // one used when the style was applied.
        var style = _redlineSettings.ResolveTextStyle(element.ChangeType);
        if(style is not null)
            element.PopStyle(style);
    }
    
    public void RestoreChangeType(HtmlTextElement element)
    {
        var changeType = GetChangeTypeFromStyle(element);
        element.SetChangeType(changeType);
    }

    private ChangeType GetChangeTypeFromStyle(HtmlTextElement textElement)
    {
        var color = textElement.Style.GetFontColor();

        // Text with no font colour is treated as Unchanged without consulting the settings.
        if (color is null) return ChangeType.Unchanged;
        return _redlineSettings.ResolveChangeTypeFromTextColour(color.Value);
    }
}
