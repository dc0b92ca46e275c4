/*
 * Builds the author, id and date attributes stamped on tracked revision elements, and answers
 * style-change visibility questions from a DocxCompareConfig. The id manager supplies revision
 * ids, the time service supplies the current UTC date string, and a StyleChangeConfigMap built
 * once in the constructor decides visibility per style property.
 */
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;
using Lornetec.Docx.Format.Ids;

namespace Lornetec.Docx.Compare.Config;

internal class DocxCompareConfigHelper
{
    private readonly ITimeService timeService;
    private readonly DocxCompareConfig config;
    private readonly UniqueIdManager idManager;
    private readonly StyleChangeConfigMap styleChangeConfigMap;

    public DocxCompareConfigHelper(ITimeService timeService, DocxCompareConfig config, UniqueIdManager idManager)
    {
        this.timeService = timeService;
        this.config = config;
        this.idManager = idManager;
        styleChangeConfigMap = new StyleChangeConfigMap(config);
    }

    /// <summary>
    /// Draws a new id from the shared revision counter on each call, so each call advances that
    /// counter.
    /// </summary>
    public object[] GetRevisionAttributes()
    {
        return
        [
            new XAttribute(XNames.W.id, idManager.Revisions.GetNextId()),
            new XAttribute(XNames.W.author, config.Author),
            new XAttribute(XNames.W.date, timeService.GetCurrentUtcTimeString()),
        ];
    }

    /// <summary>
    /// Uses the caller-supplied id instead of advancing the revision counter; author and date are
    /// filled as in the parameterless overload.
    /// </summary>
    public object[] GetRevisionAttributes(RevisionId id)
    {
        return
        [
            new XAttribute(XNames.W.id, id),
            new XAttribute(XNames.W.author, config.Author),
            new XAttribute(XNames.W.date, timeService.GetCurrentUtcTimeString()),
        ];
    }

    public RevisionId NextRevisionId()
    {
        return idManager.Revisions.GetNextId();
    }

    public bool ShouldShowStyleChangesForElement(StyleProperty styleElement)
    {
        return styleChangeConfigMap.ShouldShow(styleElement);
    }

    /// <summary>
    /// Only the Show state counts as showing; any other LayoutChanges value yields false.
    /// </summary>
    public bool ShouldShowLayoutChanges => config.StyleChanges.LayoutChanges == StyleChangeState.Show;
}
