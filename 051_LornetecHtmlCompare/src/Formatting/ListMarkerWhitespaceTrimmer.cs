using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Helper for cleaning up whitespace that sits with any paragraph marker for list markers.
/// </summary>
internal static class ListMarkerWhitespaceTrimmer
{
    /// <summary>
    /// Trims whitespace that sits between the paragraph margin and the ignored list marker, where the
    /// list marker replaces the revision indicator. Trims at most 2 '&amp;nbsp;' characters. If more
    /// are found, don't trim anything.
    /// </summary>
    /// <param name="paragraph">The paragraph to operate on.</param>
    public static void Trim(HtmlParagraph paragraph)
    {
        // Only list paragraphs carry an ignored list marker, so other paragraphs are left
        // untouched.
        if (paragraph.Style.GetValue("mso-list") is null)
        {
            return;
        }

        var ignoredRemovals = new List<HtmlTextElement>();

        foreach (HtmlTextElement textElement in paragraph.Descendants<HtmlTextElement>())
        {
            if (textElement.Style.GetValue("mso-list") != "Ignore")
            {
                // Ignored marker runs come first; the first run that is not ignored ends the scan,
                // so later text is never trimmed.
                break;
            }

            if (IsWhitespace(textElement.Value)
                && textElement.ChangeType is ChangeType.Insertion or ChangeType.Deletion)
            {
                ignoredRemovals.Add(textElement);
            }
        }

        // None found means nothing to do; more than 2 means the whitespace is taken as real
        // spacing and everything is kept.
        if (ignoredRemovals.Count is 0 or > 2)
        {
            return;
        }

        foreach (HtmlTextElement textElement in ignoredRemovals)
        {
            textElement.SetMatched();
        }
    }

    private static bool IsWhitespace(string value)
    {
        // Treats the literal entity text as a space, so a run made of only '&nbsp;' entities and
        // whitespace counts as blank.
        return string.IsNullOrWhiteSpace(value.Replace("&nbsp;", " "));
    }
}
