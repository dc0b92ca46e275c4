using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Styles.Properties;
using Lornetec.Docx.Common.Settings;
using RedlineStyleMapping;

namespace Lornetec.Docx.Redline;

public sealed class StyledRunContentFormatter
{
    private readonly RedlineSettings _redlineSettings;

    public StyledRunContentFormatter(RedlineSettings redlineSettings)
    {
        _redlineSettings = redlineSettings;
    }

    public void Format(IStyledRunContent runContent)
    {
        // Content without a revision, or not revisable, keeps its style unchanged.
        if (runContent is not IRevisable { Revision: { } revision })
        {
            return;
        }

        switch (revision)
        {
            case Revision.Delete:
                FormatIfMatches(runContent, _redlineSettings.TextDeletion);
                break;
            case Revision.Insert:
                FormatIfMatches(runContent, _redlineSettings.TextInsertion);
                break;
            case Revision.MoveFrom:
                FormatIfMatches(runContent, _redlineSettings.TextMoveFrom);
                break;
            case Revision.MoveTo:
                FormatIfMatches(runContent, _redlineSettings.TextMoveTo);
                break;
        }
    }

    /// <summary>
    /// Applies the configured redline style whatever the run's current formatting is.
    /// </summary>
    private static void FormatIfMatches(IStyledRunContent runContent, RedlineTextStyle formatter)
    {
        runContent.UpdateStyle(p => p
            .WithProperties(RedlineStyleExtensions.StyleProperties(formatter))
            // Revisions use the resolved existing font colour; and colour them red / green / blue etc.
            // So any specific font colours should be removed so that we can use the default colour - in particular the colour set on deleted runs.
            .WithoutProperty<TextFill>());
    }
}
